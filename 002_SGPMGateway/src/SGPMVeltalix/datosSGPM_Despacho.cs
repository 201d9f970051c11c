namespace SGPMVeltalix
{
    /// <summary>
    /// Plain data holder with no checks. Money and volume fields are int, so they keep whole
    /// numbers only, and Total is not derived here from Importe or ImporteNC.
    /// </summary>
    class datosSGPM_Despacho
    {
        /// <summary>
        /// Empresa en numerico
        /// </summary>
        public int Empresa { get; set; }
        /// <summary>
        /// Bomba a la que pertenece el despacho
        /// </summary>
        public int Bomba { get; set; }
        /// <summary>
        /// Numero de despacho
        /// </summary>
        public int DespachoNo { get; set; }
        /// <summary>
        /// Grado a la que pertenece el despacho
        /// </summary>
        public string Grado { get; set; }
        /// <summary>
        /// Importe del despacho
        /// </summary>
        public int Importe { get; set; }
        /// <summary>
        /// Unset int fields read 0; Grado and Estado read null.
        /// </summary>
        public int Nivel { get; set; }
        /// <summary>
        /// Precio catalogo del grado del despacho
        /// </summary>
        public int Precio { get; set; }
        /// <summary>
        /// Volumen del despacho
        /// </summary>
        public int Volumen { get; set; }
        /// <summary>
        /// Estado del despacho
        /// </summary>
        public string Estado { get; set; }
        /// <summary>
        /// Importe no cobrado
        /// </summary>
        public int ImporteNC { get; set; }
        /// <summary>
        /// Importe total a cobrar
        /// </summary>
        public int Total { get; set; }
    }
}
