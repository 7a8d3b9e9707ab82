namespace CourierNETLib.VisualComponents
{
    /// <summary>
    /// событие форматирования значения, прочитанного из XML
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="valueFromXml"></param>
    public delegate string ReadAndFormatValueEventHandler(object sender, string valueFromXml);
}
