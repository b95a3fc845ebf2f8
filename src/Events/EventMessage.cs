/*
 * Generic payload holders carrying one, two or three typed values, used as the argument type of
 * Prism pub/sub events such as the bool messages in Events.cs. Each constructor stores its
 * arguments directly, and every value stays writable through its property. A subscriber that
 * changes a property therefore changes it for anyone else holding the same published instance.
 */
namespace elvoTor.Events
{
    /// <summary>
    /// basic message 
    /// </summary>
    public class EventMessage<T>
    {
        private T _msg1;
        public T Msg1
        {
            get { return _msg1; }
            set { _msg1 = value; }
        }

        public EventMessage(T msg1)
        {
            _msg1 = msg1;
        }

    }

    public class EventMessage<S, T>
    {
        private S _msg1;
        private T _msg2;

        public S Msg1
        {
            get { return _msg1; }
            set { _msg1 = value; }
        }
        public T Msg2
        {
            get { return _msg2; }
            set { _msg2 = value; }
        }

        public EventMessage(S msg1, T msg2)
        {
            _msg1 = msg1;
            _msg2 = msg2;
        }

    }


    /// <summary>
    /// S, T and U map in order to Msg1, Msg2 and Msg3, matching the constructor's parameter order.
    /// </summary>
    public class EventMessage<S, T, U>
    {
        private S _msg1;
        private T _msg2;
        private U _msg3;
        public S Msg1
        {
            get { return _msg1; }
            set { _msg1 = value; }
        }
        public T Msg2
        {
            get { return _msg2; }
            set { _msg2 = value; }
        }
        public U Msg3
        {
            get { return _msg3; }
            set { _msg3 = value; }
        }

        public EventMessage(S msg1, T msg2, U msg3)
        {
            _msg1 = msg1;
            _msg2 = msg2;
            _msg3 = msg3;
        }

    }





}
