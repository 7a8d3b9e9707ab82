/*
 * Fills a settings dialog from the engine's settings XML and, only when the user confirms with OK,
 * saves that document to config/settings.xml under the application's startup folder.
 */
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;
using Courier.NET.engine;


namespace CourierPluginMaintaince
{
	[PluginAttribute]
	public class AppSettingsPlugin : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute(GenericArmEngine engine, string parameter)
		{
			// The as cast passes null when the engine is not a CourierEngine.
			return execute(engine as CourierEngine, parameter);
		}

		public bool execute(CourierEngine engine, string parameter)
		{
			using (AppSettingsForm appForm = new AppSettingsForm())
			{
				XmlDocument settings = engine.Settings;
				appForm.readSettings(settings);

				// Any result other than OK returns false without writing the file.
				if (appForm.ShowDialog() == DialogResult.OK)
				{
					settings.Save(Application.StartupPath + "/config/settings.xml");
					return true;
				}
				else
					return false;
			}          
		}

		#endregion
	}
}
