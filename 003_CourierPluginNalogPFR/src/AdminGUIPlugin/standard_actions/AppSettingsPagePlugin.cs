/*
 * Builds the settings page from an HTML template and saves it as tmp/page.htm, but does not open
 * it. The CourierEngine overload picks the template, adding a simple_ prefix in simple mode, and
 * resolves its path through getAbnTypeRelatedFileName. It reads the template as Windows-1251 and
 * fills the organization name, INN and user name placeholders with HTML-filtered values. It sets
 * the CryptoPro and VipNet blocks to "show" or "none" depending on whether a version string was
 * found. The GenericArmEngine overload casts with as and delegates to it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.engine;
using CourierPluginMaintaince;

namespace Courier.NET.standard_actions
{
	/// <summary>
	/// Summary description for AppSettingsPagePlugin.
	/// </summary>
	[Plugin]
	public class AppSettingsPagePlugin : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute( GenericArmEngine engine, string parameter )
		{			
			return execute( engine as CourierEngine, parameter );
		}		

		public bool execute( CourierEngine engine, string parameter )
		{
			string[] pars = parameter.Split(new char[]{' '} );

			string prefix = ( CourierEngine.Instance.IsSimpleMode ? "simple_" : "" );

			// подгружаем шаблон страницы
			string path = engine.getAbnTypeRelatedFileName( Application.StartupPath + "/html/" + prefix + "settings.htm" );

			StreamReader sr = new StreamReader( path, System.Text.Encoding.GetEncoding( 1251 ) );

			// проверка наличия программных средств определения ЭЦП
			string info_CP = SystemInfoPlugin.getCryptoProVersionFromRegister();
			// This exact result string from the registry lookup counts as CryptoPro not being
			// installed, so it is blanked and the CryptoPro block gets "none".
			if ( info_CP == "Файлы не обнаружены" ) info_CP = "";

			string info_VN = SystemInfoPlugin.getVipNetVersion();

			StringBuilder sb = new StringBuilder( sr.ReadToEnd() );

			sb.Replace( "###orgname###", HTMLHelper.filterHTML( engine.LocalOrganization.Name, false, false ) );
			sb.Replace( "###inn###", HTMLHelper.filterHTML( engine.LocalOrganization.code, false, false ) );
			sb.Replace( "###username###", HTMLHelper.filterHTML( engine.User.name, false, false ) );
			sb.Replace( "###showVipNetSettings###", ( String.IsNullOrEmpty( info_VN ) ? "none" : "show" ) );
			sb.Replace( "###showCryptoProSettings###", ( String.IsNullOrEmpty( info_CP ) ? "none" : "show" ) );
			
			string res = sb.ToString();

			sr.Close();

			// Overwrites any previous page (append is false), using the same 1251 code page as the
			// template.
			System.IO.StreamWriter sw = new StreamWriter( Application.StartupPath + "/tmp/page.htm", false, System.Text.Encoding.GetEncoding( 1251 ) );
			sw.Write( res );
			sw.Close();

			return true;

		}

		#endregion
	}
}
