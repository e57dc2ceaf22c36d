/*
 * Drives the login screen. It loads the saved username and logs in automatically when one exists;
 * otherwise it waits for the connect button. A manual login that fails falls through to
 * registering the same username, then retries as an automatic login, whose failures are shown on
 * screen. Settings live in PlayerPrefs, with the device identifier saved under the password key,
 * and UpdateOldData moves values from the older key names.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using System;
using PlayFab;
		    using PlayFab.ClientModels;

public class GuiLoginManager : MonoBehaviour {

	public static readonly string usernameData = "LoginData";
	public static readonly string passwordData = "PasswordData";

	public static readonly string usernameOldData = "lastLogin";
	public static readonly string passwordOldData = "lastPassword";

	public Text versionName;
	public GameObject loginScreen;
	[Header("Login")]
	public GameObject loginContent;
	public Text loginTrouble;
	public InputField loginUsername;
	public Button loginConnect;
	
	static GuiLoginManager instance;

	[Header("Save Setting")]
	public Toggle gameModeToggle;

	public static string lastLogin;
	public static string localPassword;

	public static GuiLoginManager Instance{
		get{ return instance; }
	}

	void Awake(){
		instance = this;

		// SaveSettings stores this identifier under passwordData.
		localPassword = SystemInfo.deviceUniqueIdentifier;
	}
	void Start(){
		Initialize ();
	}
		
	public void Initialize(){

		loginConnect.onClick.AddListener (RequestLogin);

		loginUsername.onValueChanged.AddListener (ChangeLoginUsername);

		versionName.text = string.Format ("VERSION  {0}", Application.version);

		loginScreen.SetActive (true);

		LoadingSettings();

		 
		// A remembered username skips the form and logs in at once; an empty one shows the form
		// and hides the loading indicator.
		if (loginUsername.text != string.Empty) {
			RequestLogin (true);
		} else {
			SetLoginContent (true);

			GuiPersistentManager.SetLoadingState (false);
		}
	}
		
	public void	SetLoginContent(bool state){

		loginContent.SetActive (state);

		if (state) {
			loginTrouble.gameObject.SetActive (false);
			loginTrouble.text = string.Empty;

			CheckLogin ();

		}
	}

	public void CheckLogin(){

		// Connect is enabled only for a username of 3 to 20 letters or digits.
		loginConnect.interactable = HasUsername (loginUsername.text);
	}

	public void RequestLogin(){

		RequestLogin (false);
	}
	/// <summary>
	/// automatic is true for the startup login and for retries after registering. Only a manual
	/// attempt shows the loading indicator here. Only an automatic attempt reports errors, while a
	/// failed manual attempt tries registering instead.
	/// </summary>
	public void RequestLogin(bool automatic){

		if (!automatic) {
			GuiPersistentManager.SetLoadingState (true);
		}

		// The username is saved before the result is known, so the next start remembers it even if
		// this login fails.
		SaveSettings ();

		loginConnect.interactable = false;

		ConnectionController.LoginDirect (loginUsername.text, result =>{

            loginScreen.gameObject.SetActive(false);

			// The profile display name is used when ValidateUserLogin accepts the result;
			// otherwise the typed username is used.
			string name = ConnectionController.ValidateUserLogin (result)? result.InfoResultPayload.PlayerProfile.DisplayName : loginUsername.text; 

			GameManager.user = Player.GetLocalPlayer(result.PlayFabId, name);
			GameManager.LoadingScene (2);

		}, error =>{

			if (automatic) {
				switch (error != null ? error.Error : PlayFabErrorCode.Unknown) {
				case PlayFabErrorCode.AccountNotFound:

					loginTrouble.text = "THIS ACCOUNT DON'T EXIST";

					break;
				case PlayFabErrorCode.InvalidUsernameOrPassword:

					loginTrouble.text = "INVALID USERNAME OR PASSWORD";

					break;
				default:

					loginTrouble.text = "UNKNOWN ERROR, CHECK YOU CONNECTION AND TRY AGAIN";


					break;
				}

	            loginTrouble.gameObject.SetActive(true);

				CheckLogin ();
				loginScreen.SetActive (true);
				loginConnect.interactable = true;

				GuiPersistentManager.SetLoadingState (false);
			} else {

				RequestRegister ();
			}
		});

	}

	public void RequestRegister(){

		ConnectionController.RegisterDirect(loginUsername.text, result =>{

			RequestLogin (true);

		}, error =>{

			switch (error != null ? error.Error : PlayFabErrorCode.Unknown) {
			case PlayFabErrorCode.EmailAddressNotAvailable:

				loginTrouble.text = "THIS EMAIL ADDRESS IS NOT AVAILABLE";

				break;
			case PlayFabErrorCode.InvalidEmailAddress:

				loginTrouble.text = "INVALID EMAIL ADDRESS";

				break;
			case PlayFabErrorCode.InvalidPassword:

				loginTrouble.text = "INVALID PASSWORD";

				break;
			case PlayFabErrorCode.InvalidUsername:

				loginTrouble.text = "THIS USERNAME IS NOT AVAILABLE";

				break;
			case PlayFabErrorCode.UsernameNotAvailable:

				loginTrouble.text = "USERNAME NOT AVAILABLE";

				break;
			case PlayFabErrorCode.NameNotAvailable:

				loginTrouble.text = "THIS NICKNAME IS NOT AVAILABLE";

				break;
			case PlayFabErrorCode.ProfaneDisplayName:

				loginTrouble.text = "PROFANE NICKNAME";

				break;
			default:

				loginTrouble.text = "UNKNOW ERROR, CHECK YOU CONNECTION AND TRY AGAIN";
					
				break;
			}

            // Both outcomes retry as an automatic login, and that login's failure handler writes
            // its own message into loginTrouble.
            RequestLogin(true);
		});


	}

	public static void DisconnectPlayer(){
		if (GameManager.user == null) {
			return;
		}

		// With both stored values empty, the next Initialize finds no username and shows the form.
		SaveSettings (string.Empty, string.Empty);

		GameManager.user = null;

		GameManager.LoadingScene (1);
	}

	bool HasUsername(string value){

		// Characters are checked before length. For example, "ab" passes the character loop but
		// fails the length check, and "a_b" fails on the underscore.
		foreach (char ch in value) {
			if (!char.IsLetterOrDigit (ch)) {
				return false;
			}
		}

		if (value.Length < 3 || value.Length > 20) {
			return false;
		}

		return true;
	}
	bool HasNickname(string value){

		if (value.Length < 3 || value.Length > 25) {
			return false;
		}

		return true;
	}

	bool HasPassword(string value){

		if (value.Length < 6 || value.Length > 100) {
			return false;
		}

		return true;
	}

	bool HasEmail(string value){

		// Null or empty input returns false before matching, and any exception from the match also
		// gives false.
		if (string.IsNullOrEmpty (value))
			return false;

		try {
			return Regex.IsMatch (value, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
		} catch {
			return false;
		}
	}

	public void ChangeLoginUsername(string value){
		// Spaces are stripped and written back into the field, so "my name" becomes "myname".
		value = value.Replace (" ", string.Empty);

		loginUsername.text = value;

		CheckLogin ();
	}

	public void ButtonCleanUsersData(){
		// Erases every PlayerPrefs key, including the saved login and any old keys that were not
		// migrated.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	public static void SaveSettings(){

		// With no live instance there is no field to read, so nothing is saved.
		if (Instance == null)
			return;

		PlayerPrefs.SetString (usernameData, Instance.loginUsername.text);

		PlayerPrefs.SetString (passwordData, localPassword);

		PlayerPrefs.Save();
	}
	public static void SaveSettings(string username, string password){

		PlayerPrefs.SetString (usernameData, username);

		PlayerPrefs.SetString (passwordData, password);

		PlayerPrefs.Save();
	}

	public void LoadingSettings(){

		lastLogin = PlayerPrefs.GetString (usernameData, string.Empty);

		loginUsername.text = lastLogin;

		gameModeToggle.isOn = true;
	}

    public static void UpdateOldData()
    {
        // Old values move only as a pair; a lone old username is deleted without being copied.
        if (PlayerPrefs.HasKey(usernameOldData))
        {
            if (PlayerPrefs.HasKey(passwordOldData))
            {
                PlayerPrefs.SetString(usernameData, PlayerPrefs.GetString(usernameOldData));
                PlayerPrefs.SetString(passwordData, PlayerPrefs.GetString(passwordOldData));

                PlayerPrefs.DeleteKey(usernameOldData);
                PlayerPrefs.DeleteKey(passwordOldData);
            }
            else
            {
                PlayerPrefs.DeleteKey(usernameOldData);
            }

            PlayerPrefs.Save();
        }
    }
}
