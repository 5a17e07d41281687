// Stand-in for the outside library CalroVex.CommonComponents.General (not available): the change events of
// scalar pools (and limits pools) and the transactions that gather them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.General
{
    /// <summary>One change.</summary>
    public class SingleEventArgs : EventArgs
    {
        public SingleEventArgs(Enum argType = null)
        {
            ArgType = argType;
        }

        /// <summary>Kind of change, matched by MultipleEventArgs.GetLastOccurrence.</summary>
        public Enum ArgType { get; }
    }

    /// <summary>The changes delivered together by one OnChanged event.</summary>
    public class MultipleEventArgs : EventArgs, IEnumerable
    {
        private readonly List<SingleEventArgs> _args;

        public MultipleEventArgs(IEnumerable<SingleEventArgs> args)
        {
            _args = new List<SingleEventArgs>(args);
        }

        public int Count
        {
            get { return _args.Count; }
        }

        public SingleEventArgs this[int index]
        {
            get { return _args[index]; }
        }

        /// <summary>Returns the last change of the given kind, or null.</summary>
        public SingleEventArgs GetLastOccurrence(Enum argType)
        {
            for (int i = _args.Count - 1; i >= 0; i--)
            {
                if (Equals(_args[i].ArgType, argType))
                {
                    return _args[i];
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return _args.GetEnumerator();
        }
    }

    /// <summary>The value(s) of a scalar changed.</summary>
    public class ScalarChangedEventArgs : SingleEventArgs
    {
        public ScalarChangedEventArgs(Guid scalarId)
        {
            ScalarId = scalarId;
        }

        public Guid ScalarId { get; }
    }

    /// <summary>A list scalar lost elements.</summary>
    public class ScalarArrayDiminishedEventArgs : SingleEventArgs
    {
        public ScalarArrayDiminishedEventArgs(Guid scalarId)
        {
            ScalarId = scalarId;
        }

        public Guid ScalarId { get; }
    }

    /// <summary>A scalar of the pool was shown or hidden.</summary>
    public class ScalarVisibilityChangedInPoolEventArgs : SingleEventArgs
    {
        public ScalarVisibilityChangedInPoolEventArgs(Guid scalarId)
        {
            ScalarId = scalarId;
        }

        public Guid ScalarId { get; }
    }

    /// <summary>A scalar was added to or removed from a bucket.</summary>
    public class ScalarVisibilityChangedInBucketEventArgs : SingleEventArgs
    {
        public ScalarVisibilityChangedInBucketEventArgs(Guid bucketId, Guid scalarId)
        {
            BucketId = bucketId;
            ScalarId = scalarId;
        }

        public Guid BucketId { get; }
        public Guid ScalarId { get; }
    }

    /// <summary>A child bucket was added to a pool.</summary>
    public class ScalarBucketAddedEventArgs : SingleEventArgs
    {
        public ScalarBucketAddedEventArgs(Guid bucketId)
        {
            BucketId = bucketId;
        }

        public Guid BucketId { get; }
    }

    public static class ScalarEventHelper
    {
        /// <summary>Id of the scalar whose value changed, or Guid.Empty for any other change.</summary>
        public static Guid GetScalarIdFromEventArgs(SingleEventArgs e)
        {
            ScalarChangedEventArgs changed = e as ScalarChangedEventArgs;
            return changed != null ? changed.ScalarId : Guid.Empty;
        }
    }

    /// <summary>
    /// The Events of a scalar pool, bucket or limits pool. Changes are delivered at once, or, while a
    /// Transaction holds the source, gathered (a scalar's value change counted once) and delivered when it ends.
    /// </summary>
    public class MultipleEventsSource
    {
        private readonly object _sender;
        private readonly List<SingleEventArgs> _pending = new List<SingleEventArgs>();
        private int _holdCount;

        internal MultipleEventsSource(object sender)
        {
            _sender = sender;
        }

        public event EventHandler<MultipleEventArgs> OnChanged;

        internal void Raise(SingleEventArgs e)
        {
            lock (_pending)
            {
                if (_holdCount > 0)
                {
                    if (!IsPendingValueChange(e))
                    {
                        _pending.Add(e);
                    }
                    return;
                }
            }
            Deliver(new List<SingleEventArgs> { e });
        }

        internal void Hold()
        {
            lock (_pending)
            {
                _holdCount++;
            }
        }

        /// <summary>Ends one hold; returns the gathered changes when it was the last one.</summary>
        internal List<SingleEventArgs> Release()
        {
            lock (_pending)
            {
                if (_holdCount > 0 && --_holdCount == 0 && _pending.Count > 0)
                {
                    List<SingleEventArgs> gathered = new List<SingleEventArgs>(_pending);
                    _pending.Clear();
                    return gathered;
                }
                return null;
            }
        }

        internal void Deliver(List<SingleEventArgs> args)
        {
            EventHandler<MultipleEventArgs> handler = OnChanged;
            if (handler != null && args != null && args.Count > 0)
            {
                handler(_sender, new MultipleEventArgs(args));
            }
        }

        private bool IsPendingValueChange(SingleEventArgs e)
        {
            ScalarChangedEventArgs changed = e as ScalarChangedEventArgs;
            if (changed != null)
            {
                foreach (SingleEventArgs pending in _pending)
                {
                    ScalarChangedEventArgs other = pending as ScalarChangedEventArgs;
                    if (other != null && other.ScalarId == changed.ScalarId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Holds back the change events of a pool (with all its buckets) until disposed; transactions nest and the
    /// gathered changes go out once, when the outermost one ends.
    /// </summary>
    public sealed class Transaction : IDisposable
    {
        private List<MultipleEventsSource> _sources;

        private Transaction(List<MultipleEventsSource> sources)
        {
            _sources = sources;
            foreach (MultipleEventsSource source in _sources)
            {
                source.Hold();
            }
        }

        public static Transaction On(IScalarsViewable target)
        {
            List<MultipleEventsSource> sources = new List<MultipleEventsSource>();
            ScalarBucket bucket = target as ScalarBucket;
            ScalarPool pool = bucket != null ? bucket.Pool : target as ScalarPool;
            if (pool != null)
            {
                sources.Add(pool.Events);
                foreach (ScalarBucket child in pool)
                {
                    sources.Add(child.Events);
                }
            }
            else if (target != null)
            {
                sources.Add(target.Events);
            }
            return new Transaction(sources);
        }

        public void Dispose()
        {
            if (_sources == null)
            {
                return;
            }
            List<MultipleEventsSource> sources = _sources;
            _sources = null;
            List<List<SingleEventArgs>> gathered = new List<List<SingleEventArgs>>();
            foreach (MultipleEventsSource source in sources)
            {
                gathered.Add(source.Release());
            }
            for (int i = 0; i < sources.Count; i++)
            {
                sources[i].Deliver(gathered[i]);
            }
        }
    }
}
