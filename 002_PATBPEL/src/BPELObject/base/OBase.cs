using System;
using System.Text;
using System.Diagnostics;
using PAT.BPEL.BPELParser.formatter;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.other;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL.BPELObject.@base
{
    /// <summary>
    /// Every instance in the document has a unique number (counting from 1 to n),
    /// which is called document id.
    /// </summary>
    public abstract class OBase 
    {
        private static long serialVersionUID = -1L;

        /**
		 * The document ID. Unique within the containing document.
		 */
        private int _id;

        /** OProcess may be null for the root. */
        private OProcess _owner;

        public DebugInfo debugInfo;

        public BProcess LTSProcess;

        /// <summary>
        /// The root, whose owner is null, gets id 0. Every other node takes the owner's next
        /// counter value, starting at 1, and is added to the owner's child list.
        /// </summary>
        protected OBase(OProcess owner)
        {
            _owner = owner;
            if (owner == null)
            {
                _id = 0;
            }
            else
            {
                _id = ++_owner._childIdCounter;
                _owner._children.Add(this);
            }
            Debug.Assert(_id == 0 || _owner != null);
        }

        public OProcess getOwner()
        {
            // For the root, the node itself is returned as the owner, which assumes the root is an
            // OProcess.
            return _owner == null ? (OProcess)this : _owner;
        }

        #region Wrapper calls for Object Methods

        public int hashCode()
        {
            return _id;
        }

        public bool equals(Object obj)
        {
            if (!(obj is OBase)) return false;

            OBase other = (OBase)obj;
            // Two roots always compare equal whatever their contents; other nodes must match on
            // both id and owner.
            if (_id == 0 && other._id == 0) return true;
            return _id == other._id && other._owner.equals(_owner);
        }

        #endregion

        /**
         * Returns the document id.
         * @return the unique ID for this instance within the document.
         */
	
        public int getId()
        {
            return _id;
        }
        /** Stringified representation of the object. */
        public String toString()
        {
            StringBuilder buf = new StringBuilder(GetType().Name);

            buf.Append('#');
            buf.Append(_id);

            return buf.ToString();
        }       

        public virtual XElement ToXML(XMLFormatterInfo info)
        {
            return null;
        }

        public virtual BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            return null;
        }
    }
}
