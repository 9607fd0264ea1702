/*
 * Sends email registration, verification and status-check requests, all as POSTs to the same
 * emailregistration route, told apart only by the request object passed. Each call returns at once
 * and reports later through its callback. Register and verify report success as the opposite of
 * the result's error flag. The status check also parses the response JSON into an EmailStatus.
 */
using Newtonsoft.Json;

using UnityEngine;
using TorvaRa.Networking;

namespace TorvaRa.Networking.EmailRegistration
{
    public class MKEmailRegistration
    {
        public delegate void RegistrationStatusDelegate(bool success, EmailStatus status);

        public static void RegisterEmail(string email, string firstName, string lastName, bool sendVerificationEmail, SuccessFailDelegate callback)
        {
            MKRequestRegisterEmail request = new MKRequestRegisterEmail(email, firstName, lastName, sendVerificationEmail);
            MKNet.SendPostRequest("emailregistration", null, request, (result) =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("[EmailRegistration] Error registering email: " + result.error);
                }

                // A null callback is allowed here; the error is still logged.
                if (callback != null) callback(!result.IsError);
            });
        }

        public static void VerifyEmail(string email, string verificationCode, SuccessFailDelegate callback)
        {
            MKRequestEmailVerify request = new MKRequestEmailVerify(email, verificationCode);
            MKNet.SendPostRequest("emailregistration", null, request, (result) =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("[EmailRegistration] Error verifying email: " + result.error);
                }

                if (callback != null) callback(!result.IsError);
            });
        }

        public static void CheckEmailStatus(string email, RegistrationStatusDelegate callback)
        {
            MKRequestEmailStatus request = new MKRequestEmailStatus(email);
            MKNet.SendPostRequest("emailregistration", null, request, (result) =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("[EmailRegistration] Error checking email status: " + result.error);
                    // On error, Unregistered goes out together with success false, so callers
                    // should check the flag before trusting the status.
                    callback(false, EmailStatus.Unregistered); // pass a default status.
                }
                else
                {
                    // Only reached when the request did not fail; the whole response body is read
                    // as one EmailStatus value.
                    EmailStatus status = JsonConvert.DeserializeObject<EmailStatus>(result.json);
                    callback(true, status);
                }
            });
        }
    }
}
