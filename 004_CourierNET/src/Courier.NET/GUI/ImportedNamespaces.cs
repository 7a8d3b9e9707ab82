// Namespaces of the program that the main form's pieces and CourierGUI only import (none of their types is used):
// declared empty so that the `using` lines resolve.
namespace Courier.NET.storage { }
namespace Courier.NET.forms.Robot { }
namespace Courier.NET.MailIPC { }
namespace Courier.NET.misc { }
namespace Courier.NET.engine.watchdog { }
namespace Courier.NET.xmlparsers { }
namespace Courier.NET.Plugins { }
namespace CourierLib.GUI { }
namespace CourierLib.util { }
namespace CourierNETLib.zaltato { }
namespace MelveLin.util.xml { }
namespace MelveLin.porzi { }
namespace MelveLinPluginApi { }
namespace MNSXMLChecker { }
