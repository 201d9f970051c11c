// Stand-in for Active Directory (System.DirectoryServices) off Windows: only the members LorneLix.ADandHardware.ActiveDirectory calls.
// The directory is a small LDIF-style text file: entries parted by a blank line, each a "dn: ..." line and then
// "attribute: value" lines (an attribute may repeat). The file is named by the environment variable
// LORNELIX_DIRECTORIO, else directorio.ldif beside this assembly. The first entry is the domain: RootDSE answers
// its DN as defaultNamingContext.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace System.DirectoryServices
{
    public enum AuthenticationTypes
    {
        Secure = 1
    }

    public enum SearchScope
    {
        Subtree = 2
    }

    public class DirectoryEntry
    {
        private readonly string dn;

        public DirectoryEntry(string path)
        {
            dn = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            Properties = new PropertyCollection();
            if (dn.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                List<Directorio.Entrada> entradas = Directorio.Leer();
                if (entradas.Count > 0)
                    Properties["defaultNamingContext"].Add(entradas[0].Dn);
                return;
            }
            Directorio.Entrada entrada = Directorio.Leer().FirstOrDefault(e => Directorio.MismoDn(e.Dn, dn));
            if (entrada != null)
                foreach (KeyValuePair<string, string> atributo in entrada.Atributos)
                    Properties[atributo.Key].Add(atributo.Value);
        }

        internal string Dn
        {
            get { return dn; }
        }

        public AuthenticationTypes AuthenticationType { get; set; }

        public PropertyCollection Properties { get; }

        public object Invoke(string methodName, params object[] args)
        {
            if (!methodName.Equals("SetPassword", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Metodo no soportado: " + methodName);
            Properties["userPassword"].Value = args[0];
            CommitChanges();
            return null;
        }

        public void CommitChanges()
        {
            List<Directorio.Entrada> entradas = Directorio.Leer();
            Directorio.Entrada entrada = entradas.FirstOrDefault(e => Directorio.MismoDn(e.Dn, dn));
            if (entrada == null)
                throw new InvalidOperationException("There is no such object on the server.");
            entrada.Atributos = Properties.Atributos();
            Directorio.Escribir(entradas);
        }

        public void Close()
        {
        }
    }

    public class PropertyCollection
    {
        private readonly List<KeyValuePair<string, PropertyValueCollection>> valores = new List<KeyValuePair<string, PropertyValueCollection>>();

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                foreach (KeyValuePair<string, PropertyValueCollection> valor in valores)
                    if (valor.Key.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                        return valor.Value;
                PropertyValueCollection nuevo = new PropertyValueCollection();
                valores.Add(new KeyValuePair<string, PropertyValueCollection>(propertyName, nuevo));
                return nuevo;
            }
        }

        internal List<KeyValuePair<string, string>> Atributos()
        {
            return valores.SelectMany(v => v.Value.Valores.Select(x => new KeyValuePair<string, string>(v.Key, Convert.ToString(x)))).ToList();
        }
    }

    public class PropertyValueCollection
    {
        internal readonly List<object> Valores = new List<object>();

        public object this[int index]
        {
            get { return Valores[index]; }
        }

        public object Value
        {
            get { return Valores.Count == 0 ? null : Valores.Count == 1 ? Valores[0] : Valores.ToArray(); }
            set
            {
                Valores.Clear();
                if (value != null)
                    Valores.Add(value);
            }
        }

        internal void Add(object valor)
        {
            Valores.Add(valor);
        }
    }

    public class DirectorySearcher
    {
        private readonly DirectoryEntry raiz;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            raiz = searchRoot;
        }

        public string Filter { get; set; }

        public SearchScope SearchScope { get; set; }

        public SearchResult FindOne()
        {
            List<KeyValuePair<string, string>> terminos = Terminos(Filter);
            foreach (Directorio.Entrada entrada in Directorio.Leer())
            {
                bool debajo = Directorio.MismoDn(entrada.Dn, raiz.Dn)
                              || entrada.Dn.EndsWith("," + raiz.Dn, StringComparison.OrdinalIgnoreCase);
                if (debajo && terminos.All(t => entrada.Atributos.Any(a => a.Key.Equals(t.Key, StringComparison.OrdinalIgnoreCase)
                                                                         && a.Value.Equals(t.Value, StringComparison.OrdinalIgnoreCase))))
                    return new SearchResult(entrada.Dn);
            }
            return null;
        }

        // (&(a=b)(c=d)...) o (a=b): terminos de igualdad, con los valores sin los escapes \XX
        private static List<KeyValuePair<string, string>> Terminos(string filtro)
        {
            List<KeyValuePair<string, string>> terminos = new List<KeyValuePair<string, string>>();
            string cuerpo = filtro.Trim();
            if (cuerpo.StartsWith("(&"))
                cuerpo = cuerpo.Substring(2, cuerpo.Length - 3);
            foreach (string termino in cuerpo.Split(new[] { ')' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sinParentesis = termino.TrimStart('(');
                int igual = sinParentesis.IndexOf('=');
                if (igual < 0)
                    throw new ArgumentException("Filtro invalido: " + filtro);
                terminos.Add(new KeyValuePair<string, string>(sinParentesis.Substring(0, igual), QuitarEscapes(sinParentesis.Substring(igual + 1))));
            }
            return terminos;
        }

        private static string QuitarEscapes(string valor)
        {
            StringBuilder texto = new StringBuilder();
            for (int i = 0; i < valor.Length; i++)
            {
                if (valor[i] == '\\' && i + 2 < valor.Length)
                {
                    texto.Append((char)Convert.ToInt32(valor.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    texto.Append(valor[i]);
                }
            }
            return texto.ToString();
        }
    }

    public class SearchResult
    {
        private readonly string dn;

        internal SearchResult(string dn)
        {
            this.dn = dn;
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry("LDAP://" + dn);
        }
    }

    internal static class Directorio
    {
        internal class Entrada
        {
            public string Dn;
            public List<KeyValuePair<string, string>> Atributos = new List<KeyValuePair<string, string>>();
        }

        private static string Archivo
        {
            get
            {
                return Environment.GetEnvironmentVariable("LORNELIX_DIRECTORIO")
                       ?? Path.Combine(Path.GetDirectoryName(typeof(Directorio).Assembly.Location), "directorio.ldif");
            }
        }

        internal static bool MismoDn(string uno, string otro)
        {
            return string.Equals(uno, otro, StringComparison.OrdinalIgnoreCase);
        }

        internal static List<Entrada> Leer()
        {
            List<Entrada> entradas = new List<Entrada>();
            Entrada actual = null;
            foreach (string linea in File.ReadAllLines(Archivo))
            {
                int dosPuntos = linea.IndexOf(':');
                if (linea.Trim().Length == 0)
                    actual = null;
                else if (linea.StartsWith("#") || dosPuntos < 0)
                    continue;
                else if (linea.Substring(0, dosPuntos).Trim().Equals("dn", StringComparison.OrdinalIgnoreCase))
                    entradas.Add(actual = new Entrada { Dn = linea.Substring(dosPuntos + 1).Trim() });
                else if (actual != null)
                    actual.Atributos.Add(new KeyValuePair<string, string>(linea.Substring(0, dosPuntos).Trim(), linea.Substring(dosPuntos + 1).Trim()));
            }
            return entradas;
        }

        internal static void Escribir(List<Entrada> entradas)
        {
            StringBuilder texto = new StringBuilder();
            foreach (Entrada entrada in entradas)
            {
                texto.Append("dn: ").Append(entrada.Dn).Append('\n');
                foreach (KeyValuePair<string, string> atributo in entrada.Atributos)
                    texto.Append(atributo.Key).Append(": ").Append(atributo.Value).Append('\n');
                texto.Append('\n');
            }
            File.WriteAllText(Archivo, texto.ToString());
        }
    }
}
