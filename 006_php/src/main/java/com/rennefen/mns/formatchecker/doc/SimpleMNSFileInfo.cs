namespace com.rennefen.mns.formatchecker.doc
{
	using CaseInsensitiveHashMap = com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap;

	/// <summary>
	/// Holds the common file info map and the list of payers found in one file.
	/// </summary>
	public class SimpleMNSFileInfo
	{
		/// <summary>
		/// info - common info
		/// </summary>
		protected internal CaseInsensitiveHashMap info;

		/// <summary>
		/// payers - payers
		/// </summary>
		protected internal java.util.List payers;

		/// <summary>
		/// constructor for rest one
		/// </summary>
		/// <param name="info"> common info
		/// @uml.property  name="info" </param>
		public SimpleMNSFileInfo(CaseInsensitiveHashMap info)
		{
			this.info = info;
			// The capacity of 1 is only initial; the list grows as payers are added.
			payers = new java.util.ArrayList(1);
		}
		/// <summary>
		/// Getter of the property <tt>payers</tt>
		/// @uml.property  name="payers"
		/// </summary>
		/// <returns>  Returns the payers.
		/// </returns>
		public virtual java.util.List getPayers()
		{
			// This returns the live list, so callers add payers through it.
			return payers;
		}

		/// <summary>
		/// Getter of the property <tt>info</tt>
		/// @uml.property  name="info"
		/// </summary>
		/// <returns>  Returns the info.
		/// </returns>
		public virtual CaseInsensitiveHashMap getInfo()
		{
			return info;
		}
	}
}
