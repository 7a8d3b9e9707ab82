/*
 * An action plugin that ignores the engine and parameter, does nothing and always reports success.
 */
using MelveLin.engine;

namespace Courier.NET.engine
{
    [Plugin]
    public class DefaultTweakGUIAction : IActionPlugin
    {
        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            return true;
        }

        #endregion
    }
}
