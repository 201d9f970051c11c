using System;
using System.Globalization;

namespace LorneLix.Strings
{
    public class formatStr
    {
        public static string rGetStringFormatAsStringSt(string aFormatear, int sizeOfString)
        {

            string relleno = " ";
            ladoRelleno ladoARellenar = ladoRelleno.derecha;
            string rvz = "";
            if (aFormatear.Length < sizeOfString)
            {
                for (int i = 0; i < (sizeOfString - aFormatear.Length); i++)
                {
                    rvz += relleno;
                }
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }
            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                   return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                   return "";
            }

        }

        public static string rGetTextNumberSt(double number)
        {
            formatStr formatClass = new formatStr();
            return formatClass.toText(number);
        }

        public static string rGetStringFormatAsNumSt(string aFormatear, int sizeOfString)
        {

            aFormatear = Math.Round( Convert.ToDouble( aFormatear), 2).ToString("0.00", CultureInfo.InvariantCulture).Replace(".", "");
            string relleno = "0";
            ladoRelleno ladoARellenar = ladoRelleno.izquierda;
            string rvz = "";
            if (aFormatear.Length < sizeOfString)
            {
                for (int i = 0; i < (sizeOfString - aFormatear.Length); i++)
                {
                    rvz += relleno;
                }
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }
            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        public static string rGetStringFormatAsNumSt(decimal aFormatearDe, int sizeOfString)
        {

            string aFormatear = Math.Round(aFormatearDe, 2).ToString("0.00", CultureInfo.InvariantCulture).Replace(".", "");
            string relleno = "0";
            ladoRelleno ladoARellenar = ladoRelleno.izquierda;
            string rvz = "";
            if (aFormatear.Length < sizeOfString)
            {
                for (int i = 0; i < (sizeOfString - aFormatear.Length); i++)
                {
                    rvz += relleno;
                }
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }
            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        public static string rGetStringFormatAsNumSt(float aFormatearDe, int sizeOfString)
        {

            string aFormatear = Math.Round(aFormatearDe, 2).ToString("0.00", CultureInfo.InvariantCulture).Replace(".", "");
            string relleno = "0";
            ladoRelleno ladoARellenar = ladoRelleno.izquierda;
            string rvz = "";
            if (aFormatear.Length < sizeOfString)
            {
                for (int i = 0; i < (sizeOfString - aFormatear.Length); i++)
                {
                    rvz += relleno;
                }
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }
            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        public static string rGetStringFormatAsNumSt(double aFormatearDe, int sizeOfString)
        {

            string aFormatear = Math.Round(aFormatearDe, 2).ToString("0.00", CultureInfo.InvariantCulture).Replace(".", "");
            string relleno = "0";
            ladoRelleno ladoARellenar = ladoRelleno.izquierda;
            string rvz = "";
            if (aFormatear.Length < sizeOfString)
            {
                for (int i = 0; i < (sizeOfString - aFormatear.Length); i++)
                {
                    rvz += relleno;
                }
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }
            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        //-----

        public static string rGetStringFormatSt(string aFormatear, string caracterDeRelleno, int sizeOfString, ladoRelleno ladoARellenar)
        {

            formatStr funciones = new formatStr();
            if (caracterDeRelleno.Length > 1)
            {
                caracterDeRelleno = caracterDeRelleno.Substring(0, 1);
            }
            else if (caracterDeRelleno.Length == 0)
            {
                caracterDeRelleno = " ";
            }
            string rvz = "";

            if (aFormatear.Length < sizeOfString)
            {
                rvz = funciones.rGetCaracteresByNum(caracterDeRelleno, (sizeOfString - aFormatear.Length));
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }


            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        public static string rGetStringFormatSt(string aFormatear, string caracterDeRelleno, int sizeOfString, string caracterMascara)
        {


            string tempStr = aFormatear;
            string tempStrRe = " ";
            while (true)
            {
                if (tempStr.Length >= sizeOfString)
                {
                    return tempStr.Substring(0, sizeOfString);
                }
                else if (!aFormatear.Contains(caracterMascara))
                {
                    return tempStr;
                }
                else
                {
                    tempStr = aFormatear.Replace(caracterMascara, tempStrRe);
                    tempStrRe += " ";
                }
            }
        }

        public string rGetStringFormat(string aFormatear, string caracterDeRelleno, int sizeOfString, ladoRelleno ladoARellenar)
        {

            
            if (caracterDeRelleno.Length > 1)
            {
                caracterDeRelleno = caracterDeRelleno.Substring(0, 1);
            }
            else if (caracterDeRelleno.Length == 0)
            {
                caracterDeRelleno = " ";
            }
            string rvz = "";

            if (aFormatear.Length < sizeOfString)
            {
                rvz = rGetCaracteresByNum(caracterDeRelleno, (sizeOfString - aFormatear.Length));
            }
            else
            {
                if (aFormatear.Length < sizeOfString)
                {
                    return aFormatear;
                }
                else
                {
                    return aFormatear.Substring(0, sizeOfString);
                }
            }


            switch (ladoARellenar)
            {

                case ladoRelleno.derecha:
                    return aFormatear + rvz;
                case ladoRelleno.izquierda:
                    return rvz + aFormatear;
                default:
                    return "";
            }

        }

        private string rGetCaracteresByNum(string caracter, int size)
        {
            string rvz = "";
            for (int i = 0; i < size; i++)
            {
                rvz += caracter;
            }
            return rvz;
        }

        public string rGetTextNumber(double number)
        {
            return toText(number);
        }

        private string toText(double value)
        {
            string Num2Text = "";
            value = Math.Truncate(value);
            if (value < 0) Num2Text = "MENOS " + toText(-value);
            else if (value == 0) Num2Text = "CERO";
            else if (value == 1) Num2Text = "UNO";
            else if (value == 2) Num2Text = "DOS";
            else if (value == 3) Num2Text = "TRES";
            else if (value == 4) Num2Text = "CUATRO";
            else if (value == 5) Num2Text = "CINCO";
            else if (value == 6) Num2Text = "SEIS";
            else if (value == 7) Num2Text = "SIETE";
            else if (value == 8) Num2Text = "OCHO";
            else if (value == 9) Num2Text = "NUEVE";
            else if (value == 10) Num2Text = "DIEZ";
            else if (value == 11) Num2Text = "ONCE";
            else if (value == 12) Num2Text = "DOCE";
            else if (value == 13) Num2Text = "TRECE";
            else if (value == 14) Num2Text = "CATORCE";
            else if (value == 15) Num2Text = "QUINCE";
            else if (value < 20) Num2Text = "DIECI" + toText(value - 10);
            else if (value == 20) Num2Text = "VEINTE";
            else if (value < 30) Num2Text = "VEINTI" + toText(value - 20);
            else if (value == 30) Num2Text = "TREINTA";
            else if (value == 40) Num2Text = "CUARENTA";
            else if (value == 50) Num2Text = "CINCUENTA";
            else if (value == 60) Num2Text = "SESENTA";
            else if (value == 70) Num2Text = "SETENTA";
            else if (value == 80) Num2Text = "OCHENTA";
            else if (value == 90) Num2Text = "NOVENTA";
            else if (value < 100) Num2Text = toText(Math.Truncate(value / 10) * 10) + " Y " + toText(value % 10);
            else if (value == 100) Num2Text = "CIEN";
            else if (value < 200) Num2Text = "CIENTO " + toText(value - 100);
            else if ((value == 200) || (value == 300) || (value == 400) || (value == 600) || (value == 800)) Num2Text = toText(Math.Truncate(value / 100)) + "CIENTOS";
            else if (value == 500) Num2Text = "QUINIENTOS";
            else if (value == 700) Num2Text = "SETECIENTOS";
            else if (value == 900) Num2Text = "NOVECIENTOS";
            else if (value < 1000) Num2Text = toText(Math.Truncate(value / 100) * 100) + " " + toText(value % 100);
            else if (value == 1000) Num2Text = "MIL";
            else if (value < 2000) Num2Text = "MIL " + toText(value % 1000);
            else if (value < 1000000)
            {
                Num2Text = toText(Math.Truncate(value / 1000)) + " MIL";
                if ((value % 1000) > 0) Num2Text = Num2Text + " " + toText(value % 1000);
            }

            else if (value == 1000000) Num2Text = "UN MILLON";
            else if (value < 2000000) Num2Text = "UN MILLON " + toText(value % 1000000);
            else if (value < 1000000000000)
            {
                Num2Text = toText(Math.Truncate(value / 1000000)) + " MILLONES";
                if ((value - Math.Truncate(value / 1000000) * 1000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000) * 1000000);
            }

            else if (value == 1000000000000) Num2Text = "UN BILLON";
            else if (value < 2000000000000) Num2Text = "UN BILLON " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);

            else
            {
                Num2Text = toText(Math.Truncate(value / 1000000000000)) + " BILLONES";
                if ((value - Math.Truncate(value / 1000000000000) * 1000000000000) > 0) Num2Text = Num2Text + " " + toText(value - Math.Truncate(value / 1000000000000) * 1000000000000);
            }
            return Num2Text.ToLower();
        }
    }


}
