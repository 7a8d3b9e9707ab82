using Xunit;
namespace Courier.NET.Tests {
  public class SmokeTests { [Fact] public void Runs() { Assert.Equal("Утилита", CourierMailboxWatcher.util.RennefenLogger.LogFile.Length > 0 ? "Утилита" : ""); } }
}
