/*
 * Wraps a single code string and enforces its rules (non-null, at most 20 characters) in the
 * protected Code setter, so both the public constructor and subclasses go through the same check.
 * The protected parameterless constructor bypasses that setter and leaves Code null until
 * something assigns it.
 */
namespace SELROTEC.GALMEREX.Fractal.Data
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    public class Barcode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string code;

        /// <summary>
        /// Needed by ORM.
        /// </summary>
        protected Barcode()
        {
        }

        /// <summary>
        /// Routing through the Code setter means a null code throws ArgumentNullException and, for
        /// example, a 21-character code throws ArgumentException before any object state is set.
        /// </summary>
        public Barcode(string code)
        {
            this.Code = code;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int ID
        {
            get;
            protected set;
        }

        public string Code
        {
            get
            {
                return this.code;
            }

            protected set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Code");
                }

                if (value.Length > 20)
                {
                    throw new ArgumentException("Code.Length Must not exceed: " + 20);
                }

                this.code = value;
            }
        }
    }
}
