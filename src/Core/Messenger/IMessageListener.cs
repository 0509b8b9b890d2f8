namespace Dalriria.Core.Messenger
{
    public interface IMessageListener
    {
        /// <summary>
        /// The message names this listener is handed by MessageManager.
        /// </summary>
        string[] ListenTo { get; set; }

        void ReceiveMessage(JSMessage msg);
    }
}
