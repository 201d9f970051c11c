// Stand-in for the pump controller's client (SGPMConnector), which can't be had here: only what the gateway's
// MainWindow calls. The pumps are a small set kept in memory and shared by every Connector.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SGPMConnector
{
    public class Connector
    {
        // Estado en que queda la bomba tras cada comando de ConmandosSGPM
        private static readonly Dictionary<string, string> estadoPorComando = new Dictionary<string, string>
        {
            { "SGPM_CLOSE", "CERRADA" },
            { "SGPM_REGISTER", "REGISTRADA" },
            { "SGPM_FILLUP", "DESPACHANDO" },
            { "SGPM_STOP", "DETENIDA" },
            { "SGPM_RESTART", "LIBRE" }
        };

        private static readonly List<Bomba> bombas = Enumerable.Range(1, 4).Select(n => new Bomba
        {
            BombaNo = n,
            Estado = "LIBRE",
            BDespacho = new Despacho { DespachoNo = n, Grado = "1", Importe = 0, Nivel = 1, Precio = 0, Volumen = 0 }
        }).ToList();

        public event Action<List<Bomba>> OnGetBombas;

        public bool GetBombas()
        {
            List<Bomba> copia;
            lock (bombas)
            {
                copia = new List<Bomba>(bombas);
            }
            OnGetBombas?.Invoke(copia);
            return true;
        }

        public bool SendPreset(int bomba, int grado, int monto)
        {
            return CambiaEstado(bomba, "PRESET");
        }

        public bool ExecCommand(string comando, int bomba)
        {
            string estado;
            return estadoPorComando.TryGetValue(comando, out estado) && CambiaEstado(bomba, estado);
        }

        private static bool CambiaEstado(int numero, string estado)
        {
            lock (bombas)
            {
                Bomba bomba = bombas.FirstOrDefault(b => b.BombaNo == numero);
                if (bomba == null)
                    return false;
                bomba.Estado = estado;
                return true;
            }
        }
    }

    public class Bomba
    {
        public int BombaNo { get; set; }
        public string Estado { get; set; }
        public Despacho BDespacho { get; set; }
    }

    public class Despacho
    {
        public int DespachoNo { get; set; }
        public string Grado { get; set; }
        public int Importe { get; set; }
        public int Nivel { get; set; }
        public int Precio { get; set; }
        public int Volumen { get; set; }
    }
}
