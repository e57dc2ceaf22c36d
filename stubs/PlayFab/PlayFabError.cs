// Stand-in for PlayFab's PlayFab.PlayFabError and PlayFabErrorCode (local store; see README "Stand-ins").
using System;
using System.Collections.Generic;

namespace PlayFab
{
    /// <summary>
    /// Members number from zero here, so their integer values differ from the fixed service error
    /// numbers of PlayFab's own enum.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Unknown,
        ServiceUnavailable,
        NotAuthenticated,
        InvalidParams,
        AccountNotFound,
        InvalidUsernameOrPassword,
        EmailAddressNotAvailable,
        InvalidEmailAddress,
        InvalidPassword,
        InvalidUsername,
        UsernameNotAvailable,
        NameNotAvailable,
        ProfaneDisplayName,
        SegmentNotFound
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public override string ToString()
        {
            return string.Format("PlayFabError {0} at {1}: {2}", Error, ApiEndpoint, ErrorMessage);
        }
    }

    // Thrown inside a call's work; the call hands its Error to the error callback.
    internal class PlayFabException : Exception
    {
        public readonly PlayFabError Error;

        public PlayFabException(PlayFabErrorCode code, string message, string field = null) : base(message)
        {
            Error = new PlayFabError { Error = code, ErrorMessage = message };
            if (field != null)
                Error.ErrorDetails = new Dictionary<string, List<string>> { { field, new List<string> { message } } };
        }
    }
}
