namespace com.rennefen.mns.formatchecker
{
	/// <summary>Точка входа MNSXMLChecker.exe (в Java - MNSXMLChecker.main).</summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			MNSXMLChecker.main(args);
		}
	}
}
