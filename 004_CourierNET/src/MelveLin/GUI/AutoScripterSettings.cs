namespace MelveLin.GUI
{
    /// <summary>
    /// Состояние исполнения скрипта автоматизации (courierScript*.txt): пока скрипт идет, диалоги не показываются.
    /// </summary>
    public static class AutoScripterSettings
    {
        public static bool IsAutoScriptRunning { get; set; }
        /// <summary>Пользователь прервал скрипт.</summary>
        public static bool IsAutoScripterCancelled { get; set; }

        /// <summary>Длительную операцию внутри скрипта нужно прервать.</summary>
        public static bool isAutoScripterOperationShouldBreak()
        {
            return IsAutoScriptRunning && IsAutoScripterCancelled;
        }
    }
}
