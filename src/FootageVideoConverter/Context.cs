namespace FootageVideoConverter
{
    /// <summary>
    /// The program's shared state. ConverterEngine takes its Info from here.
    /// </summary>
    class Context
    {
        public Info mInfo = new Info();
    }
}
