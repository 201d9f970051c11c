// Ejemplo: dotnet run --project 001_LorneLix/example -- <texto> <numero>
using System;
using LorneLix.ADandHardware;
using LorneLix.Encript;
using LorneLix.Strings;

string texto = args.Length > 0 ? args[0] : "Magna";
double numero = args.Length > 1 ? double.Parse(args[1]) : 1234.5;

Console.WriteLine("[" + formatStr.rGetStringFormatSt(texto, ".", 12, ladoRelleno.izquierda) + "]");
Console.WriteLine(formatStr.rGetStringFormatAsNumSt(numero, 10));
Console.WriteLine(formatStr.rGetTextNumberSt(numero));

string cifrado = AESEnhanced.rGetEncriptaStringS(texto, "llave", "vector");
Console.WriteLine(cifrado + " -> " + AESEnhanced.rGetDesEncriptaStringS(cifrado, "llave", "vector"));

Console.WriteLine(new InfoHardware().rGetInfoStandarPC());
