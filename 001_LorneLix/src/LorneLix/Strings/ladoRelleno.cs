namespace LorneLix.Strings
{
    /// <summary>
    /// Lado de la cadena que se rellena
    /// </summary>
    public enum ladoRelleno
    {
        derecha,
        izquierda
    }
}
