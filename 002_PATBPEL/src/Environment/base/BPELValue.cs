/*
 * Abstract base classes for runtime BPEL values. The XML accessors throw NotSupportedException
 * unless a subclass overrides them, and ReplaceValues fills nulls in one value from another.
 */
using PAT.BPEL.Environment.@base;
using System;
using System.Xml.Linq;
using System.Xml.Schema;
using PAT.BPEL.PPL;


namespace PAT.BPEL.Environment.@base
{
   public abstract class BPELValue
   {

      #region abstract methods

      public abstract BPELValue GetClone();

      public virtual XNode GetXMLValue() { throw new NotSupportedException(); }

      public virtual XElement GetXMLElement() { throw new NotSupportedException(); }

      // Replace Nulls in this Composite by the corresponding values in "Composite mv".

      public abstract void ReplaceValues(BPELValue mv);

      #endregion


   }

   public abstract class XMLValue : BPELValue
   {

      /// <summary>
      /// Schema set kept with the value; nothing in these base classes reads it.
      /// </summary>
      public XmlSchemaSet full;

      #region public methods

      public abstract void AssignValue(XObject obj);

      public virtual void setText(string text) { throw new NotSupportedException(); }

      public virtual void SetElement(XElement xe) { throw new NotSupportedException(); }

      #endregion
      #region methods overriden

      public override String ToString()
      {
         // Relies on GetXMLValue, so this throws for a subclass that does not override it. A null
         // XML node is shown as "(uninitialized)".
         XNode x = GetXMLValue();
         if (x == null)
            return "(uninitialized)";
         else
            return x.ToString();
      }

      #endregion




   }

}
