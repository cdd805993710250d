using System;
using System.Linq;
using Alpha;

namespace Examples
{
    /// <summary>
    /// Alpha at work: combinations, a ring list, a weak event and disposal of several objects.
    /// </summary>
    public static class AlphaExample
    {
        class Listener
        {
            public void Hear(string message)
            {
                Console.WriteLine("  listener heard: " + message);
            }
        }

        public static void Run()
        {
            Console.WriteLine("== Alpha");
            var pairs = new[] { "a", "b", "c" }.GetCombinations(2);
            Console.WriteLine("  pairs of a, b, c: " + String.Join(" ", pairs.Select(t => String.Concat(t.ToArray())).ToArray()));

            var ring = new[] { 1, 2, 3 }.ToCircularList();
            Console.WriteLine("  after the last node of the ring comes " + ring.Nodes.Last().Next.Item);

            var weakEvent = new WeakEvent<Listener>();
            var handle = new WeakEventHandle();
            var listener = new Listener();
            weakEvent.Subscribe(handle, listener);
            weakEvent.Raise(t => t.Hear("hello"));
            handle.UnsubscribeAll();
            Console.WriteLine("  subscribers after UnsubscribeAll: " + weakEvent.GetSubscribersCount());

            try
            {
                new MultiDisposable(new Failing("first"), new Failing("second")).Dispose();
            }
            catch (AggregateExceptionCompat e)
            {
                Console.WriteLine("  disposal failures: " + String.Join(", ", e.InnerExceptions.Select(t => t.Message).ToArray()));
            }
        }

        class Failing : IDisposable
        {
            readonly string _name;

            public Failing(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                throw new InvalidOperationException(_name);
            }
        }
    }
}
