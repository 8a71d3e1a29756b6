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
        /// Leaves Data0 null.
        /// </summary>
        public FormatError() : base()
        {
        }

        [DebuggerNonUserCode]
        protected FormatError(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [CompilationMapping(SourceConstructFlags.Field, (int)0)]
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
                // Builds the message by printing this whole exception with %+A, so the text comes
                // from Data0 rather than any base message.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormatError, string>>(new PrintfFormat<FSharpFunc<FormatError, string>, Unit, string, string, FormatError>("%+A")).Invoke(this);
            }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if ((object)this != null)
            {
                int a = 0;
                int c = -1640531527;
                string b = ((FormatError)(object)this).Data0;
                // a is still 0 here, so the shift terms add nothing: the hash is -1640531527 plus
                // Data0's hash, or exactly -1640531527 when Data0 is null.
                a = c + ((b != null ? ((object)b).GetHashCode() : 0) + ((a << 6) + (a >> 2)));
                return a;
            }
            else
            {
                return 0;
            }
        }

        public override int GetHashCode()
        {
            return this.GetHashCode((IEqualityComparer)LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(Exception obj, IEqualityComparer comp)
        {
            if ((object)this != null)
            {
                // Equal only to another FormatError whose Data0 matches by ordinal string
                // comparison; comp is not consulted, and two null Data0 values match.
                return (object)obj != null && ((object)obj is FormatError && string.Equals(((FormatError)(object)this).Data0, ((FormatError)(object)obj).Data0));
            }
            else
            {
                return !((object)obj != null);
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            FormatError b = this;
            Exception a = obj as Exception;
            return (object)a != null && b.Equals(a, comp);
        }

        public bool Equals(Exception obj)
        {
            if ((object)this != null)
            {
                return (object)obj != null && ((object)obj is FormatError && string.Equals(((FormatError)(object)this).Data0, ((FormatError)(object)obj).Data0));
            }
            else
            {
                return !((object)obj != null);
            }
        }

        public override bool Equals(object obj)
        {
            FormatError b = this;
            Exception a = obj as Exception;
            // Anything that is not an Exception, null included, is unequal.
            return (object)a != null && b.Equals(a);
        }
    }
}
