using System;
using System.Globalization;
using System.Runtime.InteropServices;
public static class TimeFormatter {
   [DllImport ("msvcrt", EntryPoint="time", CallingConvention=CallingConvention.Cdecl)]
   public static extern int time (out int A_0);
   /// <summary>
   /// Fecha actual del sistema como entero.
   /// </summary>
   /// <returns>Fecha del sistema como entero.</returns>
   public static uint CurrentUnixTime () {
      int actual;
      actual = 0;
      // Times from time() are cast from int to uint, so a negative result would come back as a
      // large value.
      return (uint)time (out actual);
   }
   /// <summary>
   /// Devuelve el tiempo a partir de un entero,
   /// </summary>
   /// <param name="valor">Valor entero.</param>
   /// <returns>Cadena con la fecha leida.</returns>
   public static string FormatAscTime (uint valor) {
      string resultado;
      // Only values strictly between 32768 and 2^31 are formatted. Anything else, including 0,
      // gives the error text.
      if (valor > 32768u && valor < 2147483648u) {
         resultado = FormatAscTimeRef (ref valor);
         // The trailing newline from the asctime-style format is removed here.
         resultado = resultado.TrimEnd (new char[]{'\n'});
      } else {
         resultado = "<error in date value>";
      }
      return resultado;
   }
   /// <summary>
   /// Obtiene la fecha.
   /// </summary>
   /// <param name="valor">Valor para obtener la fecha.</param>
   /// <returns>Cadena con la fecha.</returns>
   public static string FormatAscTimeRef (ref uint valor) {
      string formato;
      DateTime fecha;
      // The invariant culture keeps day and month names in English, as in "Mon Jan 01 12:00:00
      // 2024".
      formato = "ddd MMM dd HH:mm:ss yyyy\n";
      fecha = BufferConverter.a (valor);
      return fecha.ToString (formato, DateTimeFormatInfo.InvariantInfo);
   }
   /// <summary>
   /// Obtiene la fecha en una cadena en base al formato definido.
   /// </summary>
   /// <param name="valor">Fecha.</param>
   /// <returns>Cadena con la fecha leida.</returns>
   public static string FormatDateTime (DateTime valor) {
      string formato;
      formato = "ddd MMM dd HH:mm:ss yyyy";
      return valor.ToString (formato, DateTimeFormatInfo.InvariantInfo);
   }
}
