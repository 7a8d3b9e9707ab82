namespace MelveLin.GUI.CustomDialogBox
{
    /// <summary>
    /// Для диалогов с флажком "больше не спрашивать": ключ, под которым запоминается ответ пользователя.
    /// </summary>
    public struct NeverAskAgainInfo
    {
        public string Key;
    }
}
