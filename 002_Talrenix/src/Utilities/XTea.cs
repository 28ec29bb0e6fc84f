using System;
using System.IO;
using System.Text;

namespace Talrenix.Utilities
{
    public static class XTea
    {
        #region Членские переменные

        // Ключ шифрования
        private static uint[] key;

        #endregion

        #region Закрытые методы

        /// <summary>
        /// Форматирование ключа шифрования
        /// </summary>
        /// <param name="skey">Необработанный ключ шифрования</param>
        private static void FormatKey(string skey)
        {
            // Only the first 16 ASCII bytes count, packed little-endian into four words. A shorter
            // key leaves the remaining bytes zero.
            byte[] bk = Encoding.ASCII.GetBytes( skey );
            key = new uint[4];
            for ( int i = 0; i < bk.Length && i < 16; i++ )
                key[i / 4] |= (uint)bk[i] << ( i % 4 * 8 );
        }

        /// <summary>
        /// Шифрование
        /// </summary>
        /// <param name="v">Блок для шифрования</param>
        /// <param name="k">Ключ шифрования</param>
        private static void code( uint[] v, uint[] k )
        {
            uint v0 = v[0], v1 = v[1], sum = 0;
            const uint delta = 0x9e3779b9;
            uint n = 32;

            while ( n-- > 0 )
            {
                sum += delta;
                v0 += ( ( v1 << 4 ) + k[0] ) ^ ( v1 + sum ) ^ ( ( v1 >> 5 ) + k[1] );
                v1 += ( ( v0 << 4 ) + k[2] ) ^ ( v0 + sum ) ^ ( ( v0 >> 5 ) + k[3] );
            }

            v[0] = v0;
            v[1] = v1;
        }

        /// <summary>
        /// Расшифровывание
        /// </summary>
        /// <param name="v">Блок для расшифровывания</param>
        /// <param name="k">Ключ расшифровывания</param>
        private static void decode( uint[] v, uint[] k )
        {
            uint n = 32, sum;
            uint v0 = v[0], v1 = v[1];
            const uint delta = 0x9e3779b9;

            // Start at the sum that 32 rounds of code leave behind, delta * 32 mod 2^32, so the
            // rounds can be undone in reverse.
            sum = delta << 5;

            while ( n-- > 0 )
            {
                // Undo the halves in the opposite order to code, v1 before v0, and only then step
                // sum back.
                v1 -= ( ( v0 << 4 ) + k[2] ) ^ ( v0 + sum ) ^ ( ( v0 >> 5 ) + k[3] );
                v0 -= ( ( v1 << 4 ) + k[0] ) ^ ( v1 + sum ) ^ ( ( v1 >> 5 ) + k[1] );
                sum -= delta;
            }

            v[0] = v0;
            v[1] = v1;
        }

        /// <summary>
        /// Зашифровывание 8 байт по алгоритму XTea
        /// </summary>
        /// <param name="buf">Буфер с данными для зашифровывания</param>
        /// <param name="offset">Офсет в буфере от которого необходимо начинать зашифровывание</param>
        private static void Encrypt8( byte[] buf, int offset )
        {
            uint[] bbuf = new uint[2];

            // Bytes go into the two words little-endian, the same way FormatKey packs the key. buf
            // needs 8 bytes from offset.
            for ( int i = 0; i < 8; i++ )
                bbuf[i / 4] |= (uint)buf[offset + i] << ( i % 4 * 8 );

            code( bbuf, key );

            for ( int i = 0; i < 8; i++ )
                buf[offset + i] = (byte)( ( bbuf[i / 4] >> ( i % 4 * 8 ) ) & 0xFF );
        }


        /// <summary>
        /// Расшифровывание 8 байт по алгоритму XTea
        /// </summary>
        /// <param name="buf">Буфер с данными для расшифровывания</param>
        /// <param name="offset">Офсет в буфере от которого необходимо начинать расшифровывание</param>
        private static void Decrypt8( byte[] buf, int offset )
        {
            uint[] bbuf = new uint[2];

            for ( int i = 0; i < 8; i++ )
                bbuf[i / 4] |= (uint)buf[offset + i] << ( i % 4 * 8 );

            decode( bbuf, key );

            for ( int i = 0; i < 8; i++ )
                buf[offset + i] = (byte)( ( bbuf[i / 4] >> ( i % 4 * 8 ) ) & 0xFF );
        }

        #endregion

        #region Открытые методы

        /// <summary>
        /// Шифрование данных
        /// </summary>
        /// <param name="s">Шифруемая строка</param>
        /// <param name="skey">Ключ зашифровывания</param>
        /// <returns>Возвращает зашифрованную строку</returns>
        public static string Encrypt( string s, string skey )
        {
            FormatKey( skey );
            using ( MemoryStream ms = new MemoryStream() )
            using ( BinaryWriter bw = new BinaryWriter( ms, Encoding.UTF8 ) )
            {
                if ( s == null )
                    bw.Write( false );
                else
                {
                    // The leading flag keeps null apart from "", so Decrypt can return null for
                    // one and an empty string for the other.
                    bw.Write( true );
                    bw.Write( s );
                }

                // Pad with zeros to a whole number of 8-byte blocks. For "abc" that is 1 flag + 1
                // length + 3 chars = 5 bytes, padded to 8.
                while ( ms.Length % 8 != 0 )
                    ms.WriteByte( (byte)0 );

                byte[] buf = ms.ToArray();

                for ( int i = 0; i < buf.Length; i += 8 )
                    Encrypt8( buf, i );

                return Convert.ToBase64String( buf, 0, buf.Length );
            }
        }

        /// <summary>
        /// Расшифровывание данных
        /// </summary>
        /// <param name="s">Строка, которую необходимо расшифровать</param>
        /// <param name="skey">Ключ расшифровывания</param>
        /// <returns>Возвращает расшифрованную строку</returns>
        public static string Decrypt( string s, string skey )
        {
            // Null or empty input returns null before the shared key is changed.
            if ( String.IsNullOrEmpty( s ) )
                return null;

            FormatKey( skey );
            byte[] buf = Convert.FromBase64String( s );

            // The decoded length must be a multiple of 8, or Decrypt8 reads past the end of buf.
            for ( int i = 0; i < buf.Length; i += 8 )
                Decrypt8( buf, i );

            MemoryStream ms = new MemoryStream( buf );
            BinaryReader br = new BinaryReader( ms, Encoding.UTF8 );

            // ReadString reads only the length-prefixed bytes, so the zero padding is ignored.
            if ( br.ReadBoolean() )
                return br.ReadString();

            return null;
        }
        #endregion
    }
}
