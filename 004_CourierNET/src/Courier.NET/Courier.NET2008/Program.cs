using System;

namespace CourierNETLib
{
    /// <summary>
    /// Точка входа Courier.NET.exe: весь запуск - в CourierLauncher.start().
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            CourierLauncher.start();
        }
    }
}
