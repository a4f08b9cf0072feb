/*
 * Holds one model error as a plain record whose constructors fill the fields step by step, always
 * leaving unset texts empty instead of null.
 */
namespace Rentador.Vpms
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Error record of the pricing model, serialized with upper-case XML element names; code None
    /// means no error.
    /// </summary>
    public class VpmsError
    {
        /// <summary>
        /// Public fields with XmlElement attributes let XmlSerializer read and write all four
        /// values.
        /// </summary>
        [XmlElement("CODE")]
        public int Code;
        [XmlElement("SOURCEVARIABLEID")]
        public string SourceControlId;
        [XmlElement("REFVARIABLEID")]
        public string RefControlId;
        [XmlElement("MESSAGE")]
        public string Message;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it starts as a non-error.
        /// </summary>
        public VpmsError()
            : this((int)VpmsErrorCode.None)
        {
        }

        public VpmsError(int code)
        {
            Code = code;
            Message = string.Empty;
            SourceControlId = string.Empty;
            RefControlId = string.Empty;
        }

        public VpmsError(int code, string message)
            : this(code)
        {
            Message = message;
        }

        /// <summary>
        /// RefControlId is never set by a constructor and stays empty until assigned.
        /// </summary>
        public VpmsError(int code, string message, string sourceControlId)
            : this(code, message)
        {
            SourceControlId = sourceControlId;
        }

        /// <summary>
        /// Returns the instance to the same state as a freshly built non-error.
        /// </summary>
        public void Clear()
        {
            Code = (int)VpmsErrorCode.None;
            Message = string.Empty;
            SourceControlId = string.Empty;
            RefControlId = string.Empty;
        }
        
        public VpmsError Clone()
        {
            // RefControlId is copied in the initializer because no constructor takes it.
            return new VpmsError(Code, Message, SourceControlId) { RefControlId = RefControlId };
        }

        public bool IsError()
        {
            return !Code.Equals((int)VpmsErrorCode.None);
        }

        public static VpmsError Empty
        {
            get
            {
                // A new instance on each access, so callers can change it without affecting
                // others.
                return new VpmsError((int)VpmsErrorCode.None);
            }
        }

        public override string ToString()
        {
            // With code None only the message is returned, so a non-error can still carry an
            // informational text.
            return Code == (int)VpmsErrorCode.None ? Message : string.Format("Code: {0}; Message: \"{1}\"; SourceControlId: \"{2}\"; RefControlId: \"{3}\"", Code, Message, SourceControlId, RefControlId);
        }
    }
}
