// Stand-in for PlayFab's PlayFab.PlayFabServerAPI (local store; see README "Stand-ins").
using System;
using PlayFab.ServerModels;

namespace PlayFab
{
    public static class PlayFabServerAPI
    {
        // Runs a cloud script function for the player named in the request.
        public static void ExecuteCloudScript(ExecuteCloudScriptServerRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Server/ExecuteCloudScript", data =>
                CloudScript.Execute(data, data.Get(request.PlayFabId), request.FunctionName, request.FunctionParameter, new ExecuteCloudScriptResult()),
                resultCallback, errorCallback);
        }
    }
}
