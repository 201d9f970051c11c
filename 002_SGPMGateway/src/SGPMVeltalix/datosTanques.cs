/*
 * Plain data holder pairing numeric product and grade codes with a name.
 */
namespace SGPMVeltalix
{
    public class datosTanques
    {
        public int codProdPEMEX { get; set; }

        public int gradoEnBase { get; set; }
        public int idGradoProducto { get; set; }
        public string name { get; set; }
    }
}
