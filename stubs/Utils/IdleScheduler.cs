// Stand-in for the outside library CalroVex.Utils (not available): calls registered clients periodically
// on the UI thread, each on its own WinForms timer at the client's interval.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CalroVex.Utils
{
    public class IdleScheduler
    {
        private class Client
        {
            public EventHandler Handler;
            public Timer Timer;
        }

        private readonly List<Client> _clients = new List<Client>();

        /// <summary>Calls <paramref name="handler"/> every <paramref name="interval"/> (a handler added twice is re-scheduled, not doubled).
        /// Each client has its own timer, so <paramref name="priority"/> orders nothing here.</summary>
        public void AddClientForIdleProcessing(int priority, TimeSpan interval, EventHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            RemoveClientForIdleProcessing(handler);
            Client client = new Client { Handler = handler, Timer = new Timer() };
            client.Timer.Interval = (int)Math.Max(1, Math.Min(int.MaxValue, interval.TotalMilliseconds));
            client.Timer.Tick += (sender, e) => client.Handler(this, EventArgs.Empty);
            _clients.Add(client);
            client.Timer.Start();
        }

        /// <summary>Stops calling <paramref name="handler"/> (an equal delegate, e.g. a new one for the same method and target).</summary>
        public void RemoveClientForIdleProcessing(EventHandler handler)
        {
            int index = _clients.FindIndex(c => c.Handler.Equals(handler));
            if (index >= 0)
            {
                Client client = _clients[index];
                _clients.RemoveAt(index);
                client.Timer.Stop();
                client.Timer.Dispose();
            }
        }
    }
}
