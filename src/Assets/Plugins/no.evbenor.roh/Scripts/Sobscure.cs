/*
 * Encrypt and Decrypt call the same shift with opposite signs, so Decrypt undoes Encrypt. The
 * result is a new builder with the input's length.
 */
using System.Text;

//Obscures the memory and save files: printable ASCII shifted by a repeating key, the rest kept
public static class Sobscure
{
  private const string KEY = "Sobscure:RobinSays";
  private const int FIRST = 32;
  private const int RANGE = 95;

  public static StringBuilder Encrypt(StringBuilder text)
  {
    return Shift(text, 1);
  }

  public static StringBuilder Decrypt(StringBuilder text)
  {
    return Shift(text, -1);
  }

  private static StringBuilder Shift(StringBuilder text, int direction)
  {
    StringBuilder shifted = new StringBuilder(text.Length);
    for(int i = 0; i < text.Length; i++)
    {
      char c = text[i];
      if(c >= FIRST && c < FIRST + RANGE)
      {
        // Adding RANGE keeps the dividend non-negative. For example, offset 33 with a key shift of
        // 5 encrypts to 38 and decrypts as (38-5+95)%95 = 33.
        int offset = (c - FIRST + direction * (KEY[i % KEY.Length] % RANGE) + RANGE) % RANGE;
        c = (char)(FIRST + offset);
      }
      shifted.Append(c);
    }
    return shifted;
  }
}
