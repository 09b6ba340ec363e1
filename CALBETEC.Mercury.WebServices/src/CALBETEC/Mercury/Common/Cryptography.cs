/*
 * Encrypts a string to RC2 cipher bytes and decrypts such bytes back to a string. The key is the
 * MD5 hash of an ASCII password, which the caller either passes directly or selects through an
 * enum value. The enum overloads look up the password with EncryptionPassword and then call the
 * string-password overloads. Both directions derive the key and the eight-byte IV the same way, so
 * bytes only decrypt with the password that encrypted them. Any exception raised inside either
 * routine reaches the caller wrapped in a MercuryException.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace CALBETEC.Mercury.Common
{
  /// <summary>
  /// This class provides encrypting and decrypting methods using a static key
  /// </summary>
  internal class Cryptography
  {
      #region enum EncryptionPasswordType
      /// <summary>
      /// Selects which built-in password the enum-based Encrypt and Decrypt overloads use.
      /// EncryptionPassword maps every value to the same string.
      /// </summary>
      public enum EncryptionPasswordType
      {
          Default = 0
      }
      #endregion

      #region method private Cryptography()
      /// <summary>
      /// The private constructor stops instances from being created, so callers use the static
      /// methods.
      /// </summary>
      private Cryptography() {}
      #endregion

      #region method Encrypt(string plainData, EncryptionPasswordType passwordType)
      public static byte[] Encrypt(string plainData, EncryptionPasswordType passwordType)
      {
          return (Cryptography.Encrypt(plainData, EncryptionPassword(passwordType)));
      }
      #endregion
      #region method Encrypt(string plainData, string password)
      public static byte[] Encrypt(string plainData, string password)
      {
          byte[] cipherData;
          MemoryStream tempStream       = null;
          CryptoStream encryptionStream = null;

          try
          {
              // ASCIIEncoding turns any non-ASCII character into '?', so such characters do not
              // survive a round trip.
              ASCIIEncoding encoding        = new ASCIIEncoding();
              MD5 _md5                      = new MD5CryptoServiceProvider();
              // MD5 always yields 16 bytes, so the RC2 key is 128 bits for a password of any
              // length.
              byte [] bKey                  = _md5.ComputeHash(encoding.GetBytes(password));

              RC2CryptoServiceProvider _rc2 = new RC2CryptoServiceProvider();
              // The IV is eight bytes because RC2 works on 64-bit blocks. Decrypt builds the same
              // IV, and the two must match for decryption to succeed.
              byte [] bIV                   = new Byte[8]{0,0,0,0,0,0,0,0};        
              ICryptoTransform _encryptor   = _rc2.CreateEncryptor(bKey, bIV);
              tempStream                    = new MemoryStream();
              encryptionStream              = new CryptoStream(tempStream, _encryptor, CryptoStreamMode.Write);

              byte [] bPlainData            = encoding.GetBytes(plainData);
              encryptionStream.Write ( bPlainData, 0, bPlainData.Length );
              // FlushFinalBlock pads and writes the last block. Without it, ToArray would miss
              // that block. With the default PKCS7 padding, 5 plaintext bytes become 8 cipher
              // bytes and 8 become 16.
              encryptionStream.FlushFinalBlock();
              cipherData                    = tempStream.ToArray();
          }
          catch (Exception ex)
          {
              // Null arguments and provider errors are both reported as this one MercuryException,
              // with the cause kept as the inner exception.
              throw new MercuryException("An encryption error occurred.", ex);
          }
          finally
          {
              if (tempStream != null)
              {
                  tempStream.Close();
              }

              if (encryptionStream != null)
              {
                  encryptionStream.Close();
              }
          }

          return cipherData;
      }
      #endregion


      #region method Decrypt(byte[] encryptedData, EncryptionPasswordType passwordType)
      public static string Decrypt(byte[] encryptedData, EncryptionPasswordType passwordType)
      {
          return ( Cryptography.Decrypt(encryptedData, Cryptography.EncryptionPassword(passwordType) ) );
      }
      #endregion

      #region method Decrypt(byte[] encryptedData, string password)
      public static string Decrypt(byte[] encryptedData, string password)
      {
          string plainData;
          MemoryStream tempStream       = null;
          CryptoStream decryptionStream = null;

          try
          {
              ASCIIEncoding encoding        = new ASCIIEncoding();
              MD5 _md5                      = new MD5CryptoServiceProvider();
              byte [] bKey                  = _md5.ComputeHash(encoding.GetBytes(password));

              RC2CryptoServiceProvider _rc2 = new RC2CryptoServiceProvider();
              byte [] bIV                   = new Byte[8]{0,0,0,0,0,0,0,0};        
              ICryptoTransform _decryptor   = _rc2.CreateDecryptor(bKey, bIV);
              tempStream                    = new MemoryStream(encryptedData);
              decryptionStream              = new CryptoStream(tempStream, _decryptor, CryptoStreamMode.Read);
              // Padding makes the ciphertext at least as long as the plaintext, so a buffer of
              // ciphertext length can hold the result. Bytes the read does not fill stay zero.
              byte[] decryptedData          = new byte[encryptedData.Length];
              decryptionStream.Read(decryptedData, 0, decryptedData.Length);
              // Stripping NUL characters removes the zero-filled tail. For example, 8 cipher bytes
              // from a 5-character string give 5 text characters plus 3 NULs, which are dropped.
              // NUL characters in the original text are removed as well.
              plainData                     = encoding.GetString ( decryptedData ).Replace("\0", "");
          }
          catch (Exception ex)
          {
              throw new MercuryException("A decryption error occurred.", ex);
          }
          finally
          {
              if (tempStream != null)
              {
                  tempStream.Close();
              }

              if (decryptionStream != null)
              {
                  decryptionStream.Close();
              }
          }

            return plainData;
        }
        #endregion

        #region method private static string EncryptionPassword(EncryptionPasswordType passwordType)
        /// <summary>
        /// Every enum value, including Default, falls to the default branch and gets the same
        /// constant password.
        /// </summary>
        private static string EncryptionPassword(EncryptionPasswordType passwordType)
        {
            switch (passwordType) 
            {
                default:
                    return "ENCRYPTION_PASSWORD_PLACEHOLDER";
            }
        }
        #endregion
  }
}
