/*
 * Runs a login screen: the login and register buttons check the username and password fields, then
 * start a coroutine that sends them to "/login" or "/register" and hands the reply to
 * HandleResponse. The reply is shown green on success and red otherwise, and success loads scene
 * index 1. _isBusy is checked only by the login button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class LoginUI : MonoBehaviour
{
  public TMP_InputField usernameField;
  public TMP_InputField passwordField;
  public TextMeshProUGUI statusText;

  private bool _isBusy = false;

  public void OnClick_Login() {
    // Ignores the click while an earlier login still waits for its reply.
    if(_isBusy) return;

    _isBusy = true;

    if(!ValidateInput()) {
      // No request starts, so no reply would clear the flag.
      _isBusy = false;
      return;
    }
    
    StartCoroutine(NetworkManager.Instance.SendAuthRequest("/login", usernameField.text, passwordField.text, HandleResponse));
  }

  public void OnClick_Register() {
    if(!ValidateInput()) return;

    StartCoroutine(NetworkManager.Instance.SendAuthRequest("/register", usernameField.text, passwordField.text, HandleResponse));
  }

  void HandleResponse(string message, bool success) {
    // -- Localization translations are fetched here

    _isBusy = false;
    
    // Basis: Das was der Server/Code schickt (falls Key nicht gefunden wird)
    string displayMessage = message; 

    // Wir prüfen, ob der Manager existiert
    if (LocalizationManager.Instance != null)
    {
        // The server message is used as the translation key.
        displayMessage = LocalizationManager.Instance.GetTranslation(message);
    }

    statusText.text = displayMessage;
    statusText.color = (success) ? Color.green : Color.red;

    if (success) {
       Debug.Log("Wechsle zur Hauptszene...");
       SceneManager.LoadScene(1);
    }
  }

  bool ValidateInput() {
    string u = usernameField.text;
    string p = passwordField.text;

    // A three-character name such as "abc" passes, while "ab" fails.
    if(string.IsNullOrEmpty(u) || u.Length < 3) {
      // use loca to set 
      statusText.text = LocalizationManager.Instance.GetTranslation("ERR_NAME_TOO_SHORT"); 
      statusText.color = Color.red;
      return false;
    }

    if(string.IsNullOrEmpty(p) || p.Length < 4) {
      statusText.text = LocalizationManager.Instance.GetTranslation("ERR_PASS_TOO_SHORT");
      statusText.color = Color.red;
      return false;
    }

    // The status stays yellow until HandleResponse replaces it.
    statusText.text = LocalizationManager.Instance.GetTranslation("MSG_CONNECTING");
    statusText.color = Color.yellow;
    return true;
  }

  public void OnClick_Quit()
  {
      Application.Quit();
  }
}
