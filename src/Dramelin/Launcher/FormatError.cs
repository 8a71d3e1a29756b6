/*
 * Defines a serializable exception that carries one string value, exposed as Data0, and whose
 * equality and hash depend only on that value. Message is rendered from the whole instance with
 * the %+A format each time it is read, rather than from a stored text. The object-typed Equals
 * overloads narrow the argument to Exception and delegate to the Exception overloads, so two
 * instances with equal Data0 compare equal whatever their stack traces or inner exceptions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Dramelin.Launcher
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Exception)]
    public class FormatError : Exception, IStructuralEquatable
    {
        internal string DataValue;

        public FormatError(string data0) : base()
        {
            this.DataValue = data0;
        }

        /// <summary>
        /// Leaves DataValue null, so Data0 is null and the hash is the bare seed.
        /// </summary>
        public FormatError() : base()
        {
        }

        /// <summary>
        /// Restores only the base Exception state, and DataValue is never read from info, so a
        /// deserialized instance has a null Data0.
        /// </summary>
        [DebuggerNonUserCode]
        protected FormatError(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Data0
        {
            get
            {
                return this.DataValue;
            }
        }

        public override string Message
        {
            get
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormatError, string>>(new PrintfFormat<FSharpFunc<FormatError, string>, Unit, string, string, FormatError>("%+A")).Invoke(this);
            }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                int seed = -1640531527;
                string data = this.Data0;
                // hash is still 0 here, so the shift terms add nothing: the hash is -1640531527
                // plus Data0's hash, or exactly -1640531527 when Data0 is null.
                hash = seed + ((data != null ? data.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(Exception obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                // Accepts only other FormatError instances and compares Data0 ordinally, with two
                // nulls counting as equal; comp is never consulted.
                return obj != null && (obj is FormatError && string.Equals(this.Data0, ((FormatError)obj).Data0));
            }
            else
            {
                return !(obj != null);
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            Exception other = obj as Exception;
            // Null and non-exception arguments return false before the typed overload runs.
            return other != null && this.Equals(other, comp);
        }

        public bool Equals(Exception obj)
        {
            if (this != null)
            {
                return obj != null && (obj is FormatError && string.Equals(this.Data0, ((FormatError)obj).Data0));
            }
            else
            {
                return !(obj != null);
            }
        }

        public override bool Equals(object obj)
        {
            Exception other = obj as Exception;
            return other != null && this.Equals(other);
        }
    }
}
