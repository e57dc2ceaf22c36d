// Stand-in for PlayFab's PlayFab.ServerModels request and result types (local store; see README "Stand-ins").
namespace PlayFab.ServerModels
{
    public class ExecuteCloudScriptServerRequest
    {
        public string PlayFabId, FunctionName;
        public object FunctionParameter;
    }

    // The server answer carries the same members as the client's.
    public class ExecuteCloudScriptResult : PlayFab.ClientModels.ExecuteCloudScriptResult { }
}
