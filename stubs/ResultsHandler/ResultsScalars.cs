// Stand-in for the outside library CalroVex.CommonComponents.ResultsHandler (not available): the scalars of a
// results zone or file, with the user's own scalars in a bucket of their own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.ResultsHandler
{
    /// <summary>
    /// A ScalarPool whose child bucket UserBucketId holds user scalars (Double scalars, each with a variable of its
    /// own name) and whose child bucket ResultsZone, when added with AddBucket, holds the zone's results.
    /// </summary>
    public class ResultsScalars : ScalarPool
    {
        private static readonly char[] ForbiddenNameChars = { '+', '-', '*', '/', '^', '(', ')', ':', '#', '{', '}', '\t', '=' };
        private static readonly HashSet<Guid> UserDefinitionIds = new HashSet<Guid>();

        public enum AddUserScalarResult
        {
            Added,
            FailedToCreateScalar,
            ScalarAlreadyExists,
        }

        public ResultsScalars(object owner = null)
        {
            Owner = owner;
            UserScalars = AddBucket(UserBucketId);
        }

        public static Guid UserBucketId { get; } = new Guid("7d0c5e21-3b4a-4f6e-8a19-000000000001");
        public static Guid ResultsZone { get; } = new Guid("7d0c5e21-3b4a-4f6e-8a19-000000000002");

        /// <summary>The ResultsZone or ResultsFile these scalars belong to, or null.</summary>
        public object Owner { get; }
        public ScalarBucket UserScalars { get; }

        /// <summary>
        /// Adds a user scalar named name with the value read from value (current culture, else invariant).
        /// FailedToCreateScalar when the name is empty, has spaces or operator characters, or is a number, or the
        /// value is no number; ScalarAlreadyExists when a scalar of this pool, or another registered scalar, has
        /// the name (ignoring case).
        /// </summary>
        public AddUserScalarResult AddUserScalar(string name, string value, bool visible)
        {
            double number;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return AddUserScalarResult.FailedToCreateScalar;
            }
            return AddUserScalar(name, number, visible);
        }

        /// <summary>Writes the user scalars to a text file, one "name&lt;tab&gt;value" line each (invariant culture).</summary>
        public void SaveSpecialScalars(string fileName)
        {
            File.WriteAllLines(fileName, UserScalars.Select(s => NameOf(s) + "\t" + s.GetDouble().ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Reads a file written by SaveSpecialScalars: a listed user scalar gets the value, any other name is added.
        /// Lines that cannot be taken are skipped, or, with notifyLoadError, reported by an InvalidDataException
        /// once the others are loaded.
        /// </summary>
        public void LoadSpecialScalars(string fileName, bool notifyLoadError)
        {
            List<string> rejected = new List<string>();
            using (Transaction.On(this))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    string[] parts = line.Split('\t');
                    double number;
                    if (parts.Length != 2 || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        rejected.Add(line);
                        continue;
                    }
                    Scalar existing = UserScalars.FirstOrDefault(s => string.Equals(NameOf(s), parts[0].Trim(), StringComparison.OrdinalIgnoreCase));
                    if (existing != null)
                    {
                        existing.SetValue(number);
                    }
                    else if (AddUserScalar(parts[0], number, true) != AddUserScalarResult.Added)
                    {
                        rejected.Add(line);
                    }
                }
            }
            foreach (string line in rejected)
            {
                Trace.WriteLine("LoadSpecialScalars: line not loaded from " + fileName + ": " + line);
            }
            if (notifyLoadError && rejected.Count > 0)
            {
                throw new InvalidDataException(fileName + ": " + rejected.Count + " line(s) could not be loaded.");
            }
        }

        /// <summary>Writes the user scalars: their count, then the name and value of each.</summary>
        public void FastWrite(BinaryWriter writer, object context)
        {
            CheckParameter.ForNull(writer, "writer");
            List<Scalar> scalars = UserScalars.ToList();
            writer.Write(scalars.Count);
            foreach (Scalar scalar in scalars)
            {
                writer.Write(NameOf(scalar));
                writer.Write(scalar.GetDouble());
            }
            writer.Flush();
        }

        private AddUserScalarResult AddUserScalar(string name, double value, bool visible)
        {
            name = name == null ? string.Empty : name.Trim();
            double ignored;
            if (name.Length == 0 || name.Any(char.IsWhiteSpace) || name.IndexOfAny(ForbiddenNameChars) >= 0
                || double.TryParse(name, NumberStyles.Float, CultureInfo.CurrentCulture, out ignored)
                || double.IsNaN(value) || double.IsInfinity(value))
            {
                return AddUserScalarResult.FailedToCreateScalar;
            }
            if (this.SelectMany(bucket => bucket).Any(s => string.Equals(NameOf(s), name, StringComparison.OrdinalIgnoreCase)))
            {
                return AddUserScalarResult.ScalarAlreadyExists;
            }

            Guid id = ScalarManager2.Instance.Lookup(name);
            lock (UserDefinitionIds)
            {
                if (id != Guid.Empty && !UserDefinitionIds.Contains(id))
                {
                    return AddUserScalarResult.ScalarAlreadyExists;
                }
                if (id == Guid.Empty || ScalarManager2.Instance.GetScalarDefinition(id).Name != name)
                {
                    // A new name, or a known one in other letter case: register it afresh.
                    Variable variable = new Variable(id == Guid.Empty ? Guid.NewGuid() : ScalarManager2.Instance.GetScalarDefinition(id).VariableId, name);
                    variable.OutputStyle = DoubleFormatter.DoubleFormat.R;
                    VariablesManager.Instance.Register(variable);
                    id = id == Guid.Empty ? Guid.NewGuid() : id;
                    ScalarManager2.Instance.Register(new ScalarDefinition(id, name, ValueStorageType.Double, variable.Id));
                    UserDefinitionIds.Add(id);
                }
            }

            using (Transaction.On(this))
            {
                Scalar scalar = UserScalars.Add(id);
                scalar.Visible = visible;
                scalar.SetValue(value);
            }
            return AddUserScalarResult.Added;
        }

        private static string NameOf(Scalar scalar)
        {
            ScalarDefinition definition = ScalarManager2.Instance.GetScalarDefinition(scalar.Id);
            return definition != null ? definition.Name : scalar.DisplayableName;
        }
    }

    /// <summary>A zone of a results file.</summary>
    public class ResultsZone
    {
        public ResultsZone(string name, ResultsFile file)
        {
            Name = name;
            File = file;
        }

        public string Name { get; }
        public ResultsFile File { get; }
    }

    /// <summary>A results file of a results document.</summary>
    public class ResultsFile
    {
        public ResultsFile(IResultsDoc doc)
        {
            Doc = doc;
        }

        public IResultsDoc Doc { get; }
    }

    public interface IResultsDoc
    {
    }

    /// <summary>A results document that keeps a log.</summary>
    public interface IHasResultsLog
    {
        void AddResultsLogRecord(byte level, ushort messageId, string message, string zoneName);
    }
}
