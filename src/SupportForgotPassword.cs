/*
 * Runs the forgot-password page: the user enters an email, it is checked on the client, and it is
 * sent to the support route. The submit button triggers clientSideFormValidation. That method
 * either starts the request, whose reply goes to onUpdate, or shows the merged validation messages
 * and colours the failing fields red. On success, the sent-to address is shown and the login panel
 * is loaded.
 */
using System;
using System.Linq;
using iGUI;
using UnityEngine;

public class SupportForgotPassword : ScratchBehaviour
{
    public iGUILabel lblSubmit;
    public iGUILabel lblDescription;
    public iGUITextfield txtEmail;
    public iGUIButton btnSubmit;
    
    public override void Begin(object args) {
        Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
        title = "ForgotPassword.PageName";
        lblDescription.localize("ForgotPassword.Description");
        lblSubmit.localize("_Global.Submit");
        // The field is bound to a new, unused User; the email is later read straight from
        // txtEmail.value.
        txtEmail.bind(new User(), "email", Language.getString("_Global.Email"), TouchScreenKeyboardType.Default);
        btnSubmit.clickCallback += clientSideFormValidation;
    }

    /// <summary>
    /// A "success" response type alerts with the address and goes to login. Any other type shows
    /// the server's "message" entry from response.data.
    /// </summary>
    private void onUpdate(Response response) {
        if (response.responseType == "success") {
            LoadingIndicator.hide();
            Alert.show(root, (Language.getString("ForgotPassword.LinkSentTo") + txtEmail.value), "OK", null, null, null );
            Root.loadContentPanel("user/login", true);
        }
        else {
            LoadingIndicator.hide();
            Alert.show(root, (string)response.data["message"], "OK", null, null, null);
        } 
    }
    
    /// <summary>
    /// An email that breaks both rules can produce two messages. Each message is added only when
    /// errMsg does not already contain its text, so a repeat appears once, and each one is followed
    /// by a blank line.
    /// </summary>
    private void clientSideFormValidation(iGUIElement caller) {
        ValidatedForm validated = new ValidatedForm();
        validated.add("email", txtEmail.value, new [] { ValidatedForm.ValidationType.NotNullOrEmpty, ValidatedForm.ValidationType.InvalidEmailStructure }, txtEmail);
        if (validated.isValid()) {
            LoadingIndicator.show(string.Empty);
            // The validated form is posted, and the loading indicator stays up until onUpdate
            // hides it.
            StartCoroutine(Router.genericRoute("support/forgot-password/", validated.form, onUpdate));
        }
        else {
            string errMsg = "";
            int errCnt = validated.errors.Count;
            string nl = "";
            if (errCnt > 0) {
                nl = "\n\n";
            }
            foreach (ValidatedForm.ValidatedItem item in validated.errors) {
                foreach (string err in item.validationErrors) {
                    Debug.Log(item.key + ": " + err);
                    if (errMsg.Contains(err)) {
                        Debug.Log("Following message already exists in string: " + err);
                    }
                    else {
                        errMsg += err + nl;
                    }
                    
                }
            }

            Alert.show(root, errMsg, "OK", null, null, null);

            // Items that have no field object attached are skipped when colouring.
            foreach(ValidatedForm.ValidatedItem vi in validated.errors) {
                if (vi.fieldObject == null) {
                    continue;
                }
                vi.fieldObject.setColor(Color.red);
            }
        }
    }
}
