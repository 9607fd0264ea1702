using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.EmailRegistration;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class AccountServicesTests : GameServerTest
    {
        [Fact]
        public void EmailIsRegisteredThenVerifiedWithTheMailedCode()
        {
            LogIn();
            bool? registered = null, verified = null;
            EmailStatus? status = null;

            MKEmailRegistration.RegisterEmail("mochi@example.com", "Mochi", "Cat", true, ok => registered = ok);
            Wait(() => registered != null);
            MKEmailRegistration.CheckEmailStatus("mochi@example.com", (ok, s) => status = s);
            Wait(() => status != null);
            MKEmailRegistration.VerifyEmail("mochi@example.com", Backend.Emails["mochi@example.com"].verificationCode, ok => verified = ok);
            Wait(() => verified != null);

            Assert.True(registered.Value && verified.Value);
            Assert.Equal(EmailStatus.Registered, status);
            Assert.Equal((int)EmailStatus.Verified, Backend.Emails["mochi@example.com"].status);
        }

        [Fact]
        public void SupportTicketsAreOpenedUpToTheOpenTicketLimit()
        {
            MKUser me = LogIn();

            for (int i = 0; i <= Backend.SupportTicketLimit; i++)
            {
                MKSupport.Error? error = null;
                MKSupport.SendSupportRequest("mochi@example.com", "My cat vanished #" + i, (ok, e) => error = e);
                Wait(() => error != null);
                Assert.Equal(i < Backend.SupportTicketLimit ? MKSupport.Error.None : MKSupport.Error.MaxTicketLimit, error);
            }

            Assert.Equal(Backend.SupportTicketLimit, Backend.SupportTickets.Count(t => t.userId == me.userId));
            Assert.Equal(SystemInfo.deviceModel, (string)Backend.SupportTickets[0].metaData["model"]);
        }
    }
}
