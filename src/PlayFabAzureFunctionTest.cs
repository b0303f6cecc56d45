using System.Collections.Generic;
using PlayFab;
using PlayFab.CloudScriptModels;
using UnityEngine;

/// <summary>
/// Calls PlayFab CloudScript functions as the signed-in player's entity and logs the outcome.
/// </summary>
public class PlayFabAzureFunctionTest : MonoBehaviour
{
    public void CallCSharpExecuteFunction()
    {
        // The entity id and type come from PlayFabSettings.staticPlayer, which a PlayFab login
        // fills in.
        var request = new ExecuteFunctionRequest()
        {
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId,
                Type = PlayFabSettings.staticPlayer.EntityType
            },
            FunctionName = "httpexample", // Arbitrary function name
            FunctionParameter = new Dictionary<string, object>()
            {
                { "name", "samplename" }, //You can pass data into a function
                { "alpha", "fuckyeeeea" }
            },
            GeneratePlayStreamEvent = false // Set this to true to receive a Player Stream event containing the results of the function execution and any messages
        };

        // A result too large to return comes back with FunctionResultTooLarge set, so it is only
        // logged. Otherwise the time taken and the returned value are logged.
        PlayFabCloudScriptAPI.ExecuteFunction(request, result =>
        {
            // Check if function result is too large
            if (result.FunctionResultTooLarge == true)
            {
                Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
            }
            else
            {
                Debug.Log($"The {result.FunctionName} function took {result.ExecutionTimeMilliseconds} to complete");
                Debug.Log(result.FunctionResult.ToString());
            }

        }, error =>
        {
            // Handle error
            Debug.Log($"Opps Something went wrong: {error.GenerateErrorReport()}");
        }, null);
    }

    /// <summary>
    /// Serializable so Unity can store its public fields.
    /// </summary>
    [System.Serializable]
    public class MyData
    {
        public int level;
        public float timeElapsed;
        public string playerName;
    }

    /// <summary>
    /// Asks the server-side LootChest function to open the given chest, passed as the "Chest"
    /// parameter. The client only logs the reply.
    /// </summary>
    public void LootChest(int chestNo)
    {
        var request = new ExecuteFunctionRequest()
        {
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId,
                Type = PlayFabSettings.staticPlayer.EntityType
            },
            FunctionName = "LootChest",
            FunctionParameter = new Dictionary<string, object>()
            {
                { "Chest", chestNo}, //You can pass data into a function
                { "alpha", "fuckyeeeea" }
            },
            GeneratePlayStreamEvent = false // Set this to true to receive a Player Stream event containing the results of the function execution and any messages
        };

        PlayFabCloudScriptAPI.ExecuteFunction(request, result =>
        {
            // Check if function result is too large
            if (result.FunctionResultTooLarge == true)
            {
                Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
            }
            else
            {
                Debug.Log($"The {result.FunctionName} function took {result.ExecutionTimeMilliseconds} to complete");
                Debug.Log("Result: " + result.FunctionResult.ToString());
            }

        }, error =>
        {
            // Handle error
            Debug.Log($"Opps Something went wrong: {error.GenerateErrorReport()}");
        }, null);
    }
}
