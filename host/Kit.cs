// Small builders for the scene layouts: objects, UI parts with their inspector wiring, triggers, and blank art.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Kit
{
    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default, params Type[] components)
    {
        var go = new GameObject(name, components);
        // Parenting with worldPositionStays false and then setting localPosition makes position
        // relative to the parent, or a world position when parent is null.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    public static GameObject Ui(string name, Transform parent, bool active = true)
    {
        // UI parts get a RectTransform; passing false creates the part hidden, which also hides
        // everything later added under it until it is shown.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Ui<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();

    public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
    {
        var label = Ui<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    public static Image Picture(string name, Transform parent, string sprite = null)
    {
        var image = Ui<Image>(name, parent);
        // The sprite is built from a name only; without one the image has no sprite.
        if (sprite != null) image.sprite = new Sprite(sprite);
        return image;
    }

    // A button whose click calls target's method by name, as wired in the inspector.
    public static Button Button(string name, Transform parent, Object target = null, string method = null, object argument = null)
    {
        var button = Ui<Button>(name, parent);
        // The added Image becomes the target graphic; a listener is added only when a target is
        // given, and it is persistent, so Game.Click's pointer event calls method with argument.
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        if (target != null) button.onClick.AddPersistentListener(target, method, argument);
        return button;
    }

    public static Toggle Toggle(string name, Transform parent)
    {
        var toggle = Ui<Toggle>(name, parent);
        toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
        return toggle;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, bool wholeNumbers)
    {
        var slider = Ui<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = wholeNumbers;
        return slider;
    }

    public static TMP_InputField Field(string name, Transform parent)
    {
        var field = Ui<TMP_InputField>(name, parent);
        // The placeholder is a child label named after the field plus "Placeholder".
        field.placeholder = Label(name + "Placeholder", field.transform);
        return field;
    }

    public static void Down(Selectable from, Selectable to) =>
        from.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = to };

    public static Transform Point(string name, Transform parent, Vector3 position) => Obj(name, parent, position).transform;

    public static T Trigger<T>(string name, Transform parent, Vector3 position, string tag = "Untagged") where T : Collider
    {
        var trigger = Obj(name, parent, position).AddComponent<T>();
        // The tag lets scripts tell triggers apart; "Untagged" is the default.
        trigger.isTrigger = true;
        trigger.gameObject.tag = tag;
        return trigger;
    }

    public static AudioClip Clip(string name) => new AudioClip(name);

    /// <summary>
    /// The build function goes to Engine.BuildAsset; the layout properties cache the result, so
    /// each prefab is built once per process.
    /// </summary>
    public static GameObject Prefab(Func<GameObject> build) => Engine.BuildAsset(build);
}
