namespace Dalriria.Tests
{
    using Dalriria.Core.Messenger;
    using System.Collections.Generic;
    using Xunit;

    public class MessageManagerTests
    {
        private class Listener : IMessageListener
        {
            public List<JSMessage> Received = new List<JSMessage>();

            public string[] ListenTo { get; set; }

            public void ReceiveMessage(JSMessage msg)
            {
                Received.Add(msg);
            }
        }

        [Fact]
        public void ListenerGetsTheMessagesItsListenToNamesAndNoOthers()
        {
            var manager = new MessageManager();
            var listener = new Listener { ListenTo = new[] { JSMessageNames.ApplicationState, JSMessageNames.UploadProgress } };
            manager.AddListener(listener);

            manager.SendMessage(new JSMessage(JSMessageNames.UploadProgress, 7));
            manager.SendMessage(new JSMessage(JSMessageNames.LoadList, true));
            manager.SendMessage(new JSMessage(JSMessageNames.TogglePrintScreen));

            var msg = Assert.Single(listener.Received);
            Assert.Equal(JSMessageNames.UploadProgress, msg.Name);
            Assert.Equal(7, msg.Data);
        }
    }
}
