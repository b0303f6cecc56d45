// Stands in for Photon PUN (a game's server that can't be had here): ExitGames.Client.Photon's Hashtable, EventData and SendOptions.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Reading a missing key throws here, unlike Photon's Hashtable, which returns null.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public override string ToString() =>
            "{" + string.Join(", ", this.Select(p => "(" + p.Key?.GetType().Name + ")" + p.Key + "=(" + p.Value?.GetType().Name + ")" + p.Value)) + "}";

        internal static Hashtable Copy(Hashtable source)
        {
            var copy = new Hashtable();
            if (source != null) foreach (var pair in source) copy[pair.Key] = pair.Value;
            return copy;
        }

        // Photon's rule: a null value removes the key.
        internal void Merge(Hashtable changes)
        {
            foreach (var pair in changes)
                if (pair.Value == null) Remove(pair.Key);
                else this[pair.Key] = pair.Value;
        }
    }

    public class EventData
    {
        public byte Code;
        public int Sender { get; set; }
        public object CustomData { get; set; }
        public override string ToString() => "Event " + Code + " from #" + Sender;
    }

    public struct SendOptions
    {
        /// <summary>
        /// Both options are the same empty value here, unlike Photon, where SendReliable sets
        /// reliable delivery.
        /// </summary>
        public static readonly SendOptions SendReliable = new SendOptions();
        public static readonly SendOptions SendUnreliable = new SendOptions();
    }
}
