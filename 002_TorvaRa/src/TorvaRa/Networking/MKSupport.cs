using System.Text.RegularExpressions;
using UnityEngine;

namespace TorvaRa.Networking
{
    public static class MKSupport
    {
        private static readonly Regex emailRegex = new Regex("^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");

        public enum Error
        {
            None,
            BadEmail,
            BadMessage,
            RequestFailed,
            MaxTicketLimit,
            NoUser
        }

        public delegate void SupportResultDelegate(bool success, Error error);

        /// <summary>
        /// Gets meta data about the user and the system for support ticket generation
        /// </summary>
        private static TorvaRa.Networking.Support.MetaData GenerateMetaData()
        {
            // source combines the install mode and installer name, joined by " :: ".
            return new TorvaRa.Networking.Support.MetaData()
            {
                model = SystemInfo.deviceModel,
                gfxDeviceId = SystemInfo.graphicsDeviceID,
                gfxDeviceVendorId = SystemInfo.graphicsDeviceVendorID,
                gfxMemory = SystemInfo.graphicsMemorySize,
                systemMemory = SystemInfo.systemMemorySize,
                processor = SystemInfo.processorType,
                source = string.Format("{0} :: {1}", Application.installMode, Application.installerName)
            };
        }

        /// <summary>
        /// Sends a support ticket request to the server.  email and message are validated and an error is passed to the callback if either are incorrect.  Any profile data is sent along with this request.
        /// </summary>
        /// <param name="email">The email of the user sending the support ticket (required to reply)</param>
        /// <param name="message">The message with what issues the user is experiencing (1-1000 characters)</param>
        /// <param name="callback">The callback with the result of the request.  If true, then the ticket was submitted.</param>
        public static void SendSupportRequest(string email, string message, SupportResultDelegate callback)
        {
            // Checks run in order: user, then email, then message. Only the first failure is
            // reported, and no request is sent.
            if(TorvaRa.Networking.UserIdentification.MKUserID.CurrentUser == null)
            {
                if(callback != null)
                {
                    callback(false, Error.NoUser);
                }
                return;
            }

            Error error = ValidateEmail(email);
            if (error != Error.None)
            {
                if (callback != null)
                {
                    callback(false, error);
                }
                return;
            }

            error = ValidateMessage(message);
            if (error != Error.None)
            {
                if (callback != null)
                {
                    callback(false, error);
                }
                return;
            }

            // Email and message are sent together with the device details from GenerateMetaData.
            MKNet.SendPostRequest(
                "support",
                null,
                new Support.MKRequestSupport(email, message, GenerateMetaData()),
                delegate (MKNet.Response result)
                {
                    if (result.IsError)
                    {
                        if (callback != null)
                        {
                            // Matches the server's error text exactly. Any other wording maps to
                            // RequestFailed.
                            callback(false, result.error == "Open support ticket limit reached." ? Error.MaxTicketLimit : Error.RequestFailed);
                        }
                    }
                    else if (callback != null)
                    {
                        callback(true, Error.None);
                    }
                });
        }

        /// <summary>
        /// Checks if a message is valid.  Must be between 1 and 1000 characters
        /// </summary>
        private static Error ValidateMessage(string message)
        {
            // Length counts UTF-16 code units, so a character outside the Basic Multilingual
            // Plane, such as many emoji, counts as two toward the 1000 limit.
            if(string.IsNullOrEmpty(message) || message.Length > 1000)
            {
                return Error.BadMessage;
            }
            return Error.None;
        }

        /// <summary>
        /// Checks if an email is valid.
        /// </summary>
        private static Error ValidateEmail(string email)
        {
            if(string.IsNullOrEmpty(email))
            {
                return Error.BadEmail;
            }

            try
            {
                return emailRegex.IsMatch(email) ? Error.None : Error.BadEmail;
            }
            catch
            {
                // An exception from the regex is also reported as a bad email.
                return Error.BadEmail;
            }
        }
    }
}
