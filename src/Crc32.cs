public class Crc32 {
   protected static uint[] crcTable;
   /// <summary>
   /// Obtiene el CRC de los datos.
   /// </summary>
   /// <param name="datos">Arreglo de datos.</param>
   /// <param name="offset">Inicio de los datos a examinar.</param>
   /// <param name="count">Numero de elementos a examinar.</param>
   /// <returns>Devuelve el CRC del bloque de datos.</returns>
   public static uint ComputeChecksum (byte[] datos,
   int offset,
   int count) {
      return new Crc32 ().CalculateCrc (datos, offset, count);
   }
   /// <summary>
   /// Constructor.
   /// </summary>
   public Crc32 () {
      this.InitializeTable();
   }
   /// <summary>
   /// Obtiene el CRC de los datos.
   /// </summary>
   /// <param name="datos">Arreglo de datos.</param>
   /// <param name="offset">Inicio de los datos a examinar.</param>
   /// <param name="count">Numero de elementos a examinar.</param>
   /// <returns>Devuelve el CRC del bloque de datos.</returns>
   public uint CalculateCrc (byte[] datos, int offset, int count) {
      // Copying stops at the end of datos, so any positions past the end stay zero and still count
      // towards count. count must not be negative.
      byte[] buffer = new byte[count];
      for (int i = 0, j = offset;
      j < datos.Length && i < count;
      i++, j++) {
         buffer[i] = datos[j];
      }
      // The register starts at all ones and the result is XORed with all ones again. Zero bytes
      // therefore still change the checksum, and count 0 gives 0.
      uint crc = uint.MaxValue;
      for (int k = 0;
      k < count;
      k++) {
         // Each step folds one byte into the low 8 bits of the running value and looks up the
         // table entry for that index. The reflected table makes this a right shift.
         crc = crc >> 8 ^ crcTable [(int)crc & 255 ^ buffer[k]];
      }
      return crc ^ uint.MaxValue;
   }
   /// <summary>
   /// Iniciar la tabla interna en base al polinomio.
   /// </summary>
   private void InitializeTable () {
      // The table is static and built only once. Every later instance reuses it.
      if (crcTable != null)
         return;
      crcTable = new uint[256];
      uint polinomio = 0x04C11DB7u;
      uint bitAlto = 0x80000000u;
      for (int i = 0;
      i < 256;
      i++) {
         // Each index is bit-reversed into the top byte and divided MSB-first by the normal
         // polynomial, then reversed back. This gives the reflected CRC-32 table.
         crcTable[i] = this.ReflectBits ((uint)i, 8) << 24;
         for (int j = 0;
         j < 8;
         j++) {
            uint desplazado = crcTable[i] << 1;
            uint mascara = (crcTable[i] & bitAlto) != 0u ? polinomio : 0u;
            crcTable[i] = desplazado ^ mascara;
         }
         crcTable[i] = this.ReflectBits (crcTable[i], 32);
      }
   }
   /// <summary>
   /// Hace los bits inversos.
   /// </summary>
   /// <param name="valor">Valor del numero.</param>
   /// <param name="bits">Bits existentes en el numero.</param>
   /// <returns>Devuelve el numero de bits inverso.</returns>
   private uint ReflectBits (uint valor, int bits) {
      uint resultado = 0u;
      for (int i = 1;
      i < bits + 1;
      i++) {
         if ((valor & 1u) != 0u)
            resultado |= 1u << bits - i;
         valor >>= 1;
      }
      return resultado;
   }
}

/// <summary>
/// One CRC-32 step on the table of Crc32: folds one byte into a running value.
/// </summary>
public class Crc : Crc32 {
   public static uint Update (uint crc, byte value) {
      if (crcTable == null)
         new Crc32 ();
      return crc >> 8 ^ crcTable [(int)crc & 255 ^ value];
   }
}
