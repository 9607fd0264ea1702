/*
 * Runs the realtime TCP layer end to end against a running game server. Two clients connect and
 * join one room, one sends a message the other hears, and the server's realtime side is then shut
 * down. Conditions handed to Wait call Update on clients that must process incoming traffic.
 */
using System.Linq;
using MKNetShared.RealtimeMessages;
using TorvaRa.Networking.Realtime;
using Xunit;

namespace TorvaRa.Tests
{
    public class RealtimeTests : GameServerTest
    {
        public class Meow : RealtimeMessage
        {
            public string text;
        }

        [Fact]
        public void RoomMembersHearEachOther()
        {
            LogIn();
            Meow heard = null;
            using (MKNetTcpClient tabby = new MKNetTcpClient("127.0.0.1", server.TcpPort))
            using (MKNetTcpClient mochi = new MKNetTcpClient("127.0.0.1", server.TcpPort))
            {
                // Only mochi registers a Meow handler, so heard is set only when mochi processes
                // one.
                mochi.SetMessageHandler(typeof(Meow), message => heard = (Meow)message);
                // Each client answers the server's PING with a PONG once it is Ready.
                Wait(() =>
                {
                    tabby.Update();
                    mochi.Update();
                    return tabby.Ready && mochi.Ready && server.Realtime.Connections.Count(c => c.pongs > 0) == 2;
                });

                tabby.JoinRoom("cat den", "chat");
                mochi.JoinRoom("cat den", "chat");
                // The test expects the room to be stored as the first argument with its space
                // turned into an underscore, then a space and the second argument.
                Wait(() => server.Realtime.Connections.All(c => c.room == "cat_den chat"));
                tabby.SendMessage(new Meow { text = "mrrp" });
                Wait(() =>
                {
                    mochi.Update();
                    return heard != null;
                });
                Assert.Equal("mrrp", heard.text);

                tabby.LeaveRoom();
                // Only tabby left, so exactly one connection should have a null room.
                Wait(() => server.Realtime.Connections.Count(c => c.room == null) == 1);
            }

            // Disposing both clients should leave the server with no connections.
            Wait(() => server.Realtime.Connections.Count == 0);
        }

        [Fact]
        public void ClientClosesWhenTheServerDropsTheConnection()
        {
            LogIn();
            using (MKNetTcpClient tabby = new MKNetTcpClient("127.0.0.1", server.TcpPort))
            {
                Wait(() =>
                {
                    tabby.Update();
                    return tabby.Ready;
                });

                server.Realtime.Dispose();
                // This condition does not call Update, so tabby's Connected must turn false
                // without it.
                Wait(() => !tabby.Connected);
            }
        }
    }
}
