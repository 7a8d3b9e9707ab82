// Stand-in for outside products whose namespaces the code imports but none of whose types it uses (the assemblies
// can't be had): the namespaces are declared empty, so that the `using` lines resolve. Compiled into Courier.NET.
namespace ApplicationServices { }
namespace NALOGRUConverter { }
namespace com.cryptopro.plugin.courier { }
namespace Evrenia.NDS2.App.Func { }
namespace library.soap.xml.ReplyAdv { }
namespace XAdES_BESnet { }
namespace NChecker.BIDI.MNS { }
namespace NChecker.NDS.MNS.XML.Exceptions { }
namespace System.Windows.Forms.BIDI { }
namespace de.zsi.cryptographie { }
namespace NCryptoProvider { }
