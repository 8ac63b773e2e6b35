using PAT.BPEL.Environment.@base;
using PAT.BPEL.LTS.data;
using System;
using System.Xml.Linq;
using PAT.BPEL.LTS.exp;
using System.Xml.Schema;
using PAT.BPEL.PPL;
using Configuration = PAT.BPEL.ServiceRuntime.Configuration;


namespace PAT.BPEL.Environment.@base
{
   public abstract class BPELValue
   {

      #region abstract methods

      public abstract BPELValue GetClone();

      public abstract XNode GetXMLValue();

      public abstract XElement GetXMLElement();

      // Replace Nulls in this Composite by the corresponding values in "Composite mv".

      public abstract void ReplaceValues(BPELValue mv);

      #endregion


   }

   public abstract class XMLValue : BPELValue
   {

      public XmlSchemaSet full;

      #region public methods

      public abstract void AssignValue(XObject obj);

      #endregion
      #region methods overriden

      /// <summary>
      /// Shows "(uninitialized)" when no XML value has been assigned yet.
      /// </summary>
      public override String ToString()
      {
         XNode x = GetXMLValue();
         if (x == null)
            return "(uninitialized)";
         else
            return x.ToString();
      }

      #endregion




   }

}
