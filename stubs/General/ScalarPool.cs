// Stand-in for the outside library CalroVex.CommonComponents.General (not available): pools of scalars, made of a
// main bucket and child buckets.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.General
{
    /// <summary>Where a scalar sits: its bucket and id.</summary>
    public class ScalarLocation
    {
        internal ScalarLocation(ScalarBucket bucket, Guid scalarId)
        {
            Bucket = bucket;
            ScalarId = scalarId;
        }

        internal ScalarBucket Bucket { get; }
        internal Guid ScalarId { get; }
    }

    /// <summary>Scalars that can be listed and watched.</summary>
    public interface IScalarsViewable
    {
        MultipleEventsSource Events { get; }
        List<ScalarLocation> VisibleScalars { get; }
        Scalar GetScalar(ScalarLocation location);
    }

    /// <summary>
    /// A group of scalars of a pool. Its Events report changes of its own scalars; adding or removing one raises
    /// ScalarVisibilityChangedInBucketEventArgs. Everything it reports also reaches the pool's Events.
    /// </summary>
    public class ScalarBucket : IScalarsViewable, IEnumerable<Scalar>
    {
        private readonly List<Scalar> _scalars = new List<Scalar>();

        internal ScalarBucket(Guid id, ScalarPool pool, ScalarBucket parent)
        {
            Id = id;
            Pool = pool;
            Parent = parent;
            Events = new MultipleEventsSource(this);
        }

        public Guid Id { get; }
        public MultipleEventsSource Events { get; }
        internal ScalarPool Pool { get; }
        internal ScalarBucket Parent { get; }

        public int Count
        {
            get { lock (_scalars) { return _scalars.Count; } }
        }

        /// <summary>The scalar with this id in this bucket, or null.</summary>
        public Scalar this[Guid scalarId]
        {
            get
            {
                lock (_scalars)
                {
                    return _scalars.Find(s => s.Id == scalarId);
                }
            }
        }

        public List<ScalarLocation> VisibleScalars
        {
            get
            {
                lock (_scalars)
                {
                    return _scalars.FindAll(s => s.Visible).ConvertAll(s => new ScalarLocation(this, s.Id));
                }
            }
        }

        public Scalar GetScalar(ScalarLocation location)
        {
            CheckParameter.ForNull(location, "location");
            return location.Bucket[location.ScalarId];
        }

        public bool Contains(Guid scalarId)
        {
            return this[scalarId] != null;
        }

        /// <summary>
        /// Adds a scalar made from its registered definition (ScalarManager2) and returns it; a scalar already in
        /// the pool is returned as it is. ArgumentException when the id is not registered.
        /// </summary>
        public Scalar Add(Guid scalarId)
        {
            Scalar existing = Pool[scalarId];
            if (existing != null)
            {
                return existing;
            }
            ScalarDefinition definition = ScalarManager2.Instance.GetScalarDefinition(scalarId);
            if (definition == null)
            {
                throw new ArgumentException("Scalar " + scalarId + " is not registered.", "scalarId");
            }
            Scalar scalar = new Scalar(definition, this);
            lock (_scalars)
            {
                _scalars.Add(scalar);
            }
            Report(new ScalarVisibilityChangedInBucketEventArgs(Id, scalarId));
            return scalar;
        }

        /// <summary>Removes the scalar; false when it is not in this bucket.</summary>
        public bool Remove(Guid scalarId)
        {
            Scalar scalar;
            lock (_scalars)
            {
                scalar = _scalars.Find(s => s.Id == scalarId);
                if (scalar == null)
                {
                    return false;
                }
                _scalars.Remove(scalar);
            }
            scalar.Bucket = null;
            Report(new ScalarVisibilityChangedInBucketEventArgs(Id, scalarId));
            return true;
        }

        public void Clear()
        {
            List<Scalar> removed;
            lock (_scalars)
            {
                removed = new List<Scalar>(_scalars);
            }
            foreach (Scalar scalar in removed)
            {
                Remove(scalar.Id);
            }
        }

        internal void Report(SingleEventArgs e)
        {
            Events.Raise(e);
            Pool.Events.Raise(e);
        }

        public IEnumerator<Scalar> GetEnumerator()
        {
            lock (_scalars)
            {
                return new List<Scalar>(_scalars).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A pool of scalars: a main bucket and child buckets. Enumerating it gives every bucket, the main one first;
    /// its Events report the changes of all of them, with the pool as sender.
    /// </summary>
    public class ScalarPool : IScalarsViewable, IEnumerable<ScalarBucket>
    {
        private readonly List<ScalarBucket> _buckets = new List<ScalarBucket>();

        public ScalarPool()
        {
            Events = new MultipleEventsSource(this);
            MainBucket = new ScalarBucket(Guid.Empty, this, null);
            _buckets.Add(MainBucket);
        }

        public MultipleEventsSource Events { get; }
        public ScalarBucket MainBucket { get; }

        /// <summary>The scalar with this id in any bucket, or null.</summary>
        public Scalar this[Guid scalarId]
        {
            get
            {
                foreach (ScalarBucket bucket in this)
                {
                    Scalar scalar = bucket[scalarId];
                    if (scalar != null)
                    {
                        return scalar;
                    }
                }
                return null;
            }
        }

        /// <summary>Visible scalars of all buckets.</summary>
        public List<ScalarLocation> VisibleScalars
        {
            get
            {
                List<ScalarLocation> locations = new List<ScalarLocation>();
                foreach (ScalarBucket bucket in this)
                {
                    locations.AddRange(bucket.VisibleScalars);
                }
                return locations;
            }
        }

        public Scalar GetScalar(ScalarLocation location)
        {
            CheckParameter.ForNull(location, "location");
            return location.Bucket[location.ScalarId];
        }

        /// <summary>Adds a registered scalar to the main bucket (see ScalarBucket.Add).</summary>
        public Scalar Add(Guid scalarId)
        {
            return MainBucket.Add(scalarId);
        }

        /// <summary>Returns the bucket with this id, adding it under the main bucket (ScalarBucketAddedEventArgs) if needed.</summary>
        public ScalarBucket AddBucket(Guid bucketId)
        {
            ScalarBucket bucket;
            lock (_buckets)
            {
                bucket = _buckets.Find(b => b.Id == bucketId);
                if (bucket != null)
                {
                    return bucket;
                }
                bucket = new ScalarBucket(bucketId, this, MainBucket);
                _buckets.Add(bucket);
            }
            Events.Raise(new ScalarBucketAddedEventArgs(bucketId));
            return bucket;
        }

        public List<ScalarBucket> GetChildBuckets(ScalarBucket parent)
        {
            lock (_buckets)
            {
                return _buckets.FindAll(b => b.Parent == parent);
            }
        }

        public IEnumerator<ScalarBucket> GetEnumerator()
        {
            lock (_buckets)
            {
                return new List<ScalarBucket>(_buckets).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
