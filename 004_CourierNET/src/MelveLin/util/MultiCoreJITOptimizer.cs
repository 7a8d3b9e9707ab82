/*
 * Records a multicore JIT profile per application so later starts can precompile the recorded
 * methods in the background.
 */
using System;
using System.IO;
using System.Runtime;

namespace MelveLin.engine
{
    /// <summary>Ускорение старта: профиль многопоточной JIT-компиляции в каталоге данных пользователя</summary>
    public static class MultiCoreJITOptimizer
    {
        public static void initMultiCoreJIT(string appName)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName ?? "Courier.NET");
            Directory.CreateDirectory(dir);
            // The root folder must exist and be set before StartProfile; a null appName still
            // names the file ".jitprofile".
            ProfileOptimization.SetProfileRoot(dir);
            ProfileOptimization.StartProfile(appName + ".jitprofile");
        }
    }
}
