namespace Dalriria.Core.Messenger
{
    public class JSMessage
    {
        public JSMessage(string name)
            : this(name, null)
        {
        }

        public JSMessage(string name, object data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public object Data { get; }
    }
}
