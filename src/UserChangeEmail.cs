/*
 * Lets the signed-in user change their email. Done triggers client-side validation and then posts
 * the form to "user/change-email/". On success the cached user's email is updated and navigation
 * goes back with a confirmation. On failure the server's error keys are turned into localized
 * messages. Client validation errors are shown together in one alert, and their fields are marked
 * red.
 */
using UnityEngine;
using System.Collections.Generic;
using iGUI;

public class UserChangeEmail : ScratchBehaviour
{
    public iGUILabel lblChangeEmail;
    public iGUILabel lblUsername;
    public iGUITextfield txtNewEmail;
    public iGUITextfield txtVerifyNewEmail;
    public iGUITextfield txtPassword;

    User user;

    public override void Begin(object args)
    {
        Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
        user = User.currentUser;
        title = "ChangeEmail.PageName";
        lblChangeEmail.label.text = Language.getString("ChangeEmail.ChangeEmailFor");
        lblUsername.label.text = user.username;

        // Each field is bound to a fresh User object under "email"; validateForm reads the typed
        // text from each field's value instead.
        txtNewEmail.bind(new User(), "email", Language.getString("_Global.NewEmail"), TouchScreenKeyboardType.EmailAddress);
        txtVerifyNewEmail.bind(new User(), "email", Language.getString("_Global.Verify") + " " + Language.getString("_Global.NewEmail"), TouchScreenKeyboardType.EmailAddress);
        txtPassword.bind(new User(), "email", Language.getString("_Global.Password"), TouchScreenKeyboardType.Default);
    }

    public override void onDoneButtonClicked()
    {
        validateForm(root);
    }

    void onUpdate(Response response)
    {
        if (response.responseType == "success")
        {
            LoadingIndicator.hide();
            // The new email comes from the text field, not from the response, and is stored
            // through user.update.
            user.email = txtNewEmail.value;
            user.update();

            Root.goBack(true);
            Alert.show(root, Language.getString("_Global.Email") + " " + Language.getString("_Global.UpdateSuccessful"), "OK");
        }
        else
        {
            LoadingIndicator.hide();

            string resultString = string.Empty;

            // A "general_failure" key replaces all messages gathered so far with the
            // password-denied text and stops. Otherwise only dictionary values are read, as
            // rule-to-message maps.
            foreach (var fieldkvp in response.data)
            {
                if (fieldkvp.Key == "general_failure") {
                    resultString = Language.getString("Error.PasswordDenied");
                    break;
                }

                // The exact type is compared, so strings, lists and dictionary subclasses are
                // skipped.
                if (fieldkvp.Value.GetType() != typeof(Dictionary<string, object>)) continue;

                var result = fieldkvp.Value.toEntity<Dictionary<string, string>>();
                foreach (var kvp in result)
                {
                    // "recordFound" and "notSame" map to fixed messages and end the scan of that
                    // field. Other rules go through Validation.getMessageForRule, one line each;
                    // for example, {"newIdentity": {"recordFound": ...}} yields only the
                    // email-in-use text.
                    if (kvp.Key == "recordFound")
                    {
                        resultString += Language.getString("Error.EmailInUse");
                        break;
                    }
                    if (kvp.Key == "notSame")
                    {
                        resultString += Language.getString("Error.EmailFieldsDontMatch");
                        break;
                    }

                    resultString += Validation.getMessageForRule(kvp.Key, fieldkvp.Key) + "\n";
                }
            }
            Alert.show(root, resultString, "OK");
        }
    }

    void validateForm(iGUIElement caller)
    {
        var vform = new ValidatedForm();
        // The keys newIdentity, newIdentityVerify and credential become the posted form's field
        // names.
        vform.add("newIdentity", txtNewEmail.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty, ValidatedForm.ValidationType.InvalidEmailStructure }, txtNewEmail);
        // MatchesCompareString compares the verify field with the new email passed as the last
        // argument.
        vform.add("newIdentityVerify", txtVerifyNewEmail.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty, ValidatedForm.ValidationType.InvalidEmailStructure, ValidatedForm.ValidationType.MatchesCompareString }, txtVerifyNewEmail, txtNewEmail.value);
        vform.add("credential", txtPassword.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty, ValidatedForm.ValidationType.InsufficientCharacterCount }, txtPassword);

        if (vform.isValid())
        {
            LoadingIndicator.show(string.Empty);
            StartCoroutine(Router.genericRoute("user/change-email/", vform.form, onUpdate));
        }
        else
        {
            var resultString = string.Empty;

            var count = vform.errors.Count;
            var secondary = string.Empty;
            // When there are errors, each message is followed by a blank line.
            if (count > 0)
            {
                secondary = "\n\n";
            }

            foreach (ValidatedForm.ValidatedItem vm in vform.errors)
            {
                
                foreach (string item in vm.validationErrors)
                {

                    Debug.Log(vm.key + ": "+item);
                    // A message is skipped if the text gathered so far already contains it. For
                    // example, two empty fields that give the same NotNullOrEmpty message show it
                    // once, and a message that is a substring of one already added is dropped too.
                    if (resultString.Contains(item)){
                        Debug.Log("Following message already exists in string: "+item);
                    } else{
                        resultString += item + secondary;
                    }
                }
            }
            Alert.show(root, resultString, "OK");

            foreach (ValidatedForm.ValidatedItem vm in vform.errors)
            {
                // Errors without a field object get no red label.
                if (vm.fieldObject == null) continue;
                vm.fieldObject.setLabelColor(Color.red);
            }
        }
    }


}
