// Stand-in for the Unity engine: UnityEngine.TextAsset — a text file of Resources (`X.txt` is the asset X).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_Bytes = bytes;
		}

		// The file decoded as UTF-8 (a byte-order mark is dropped, as Unity does).
		public string text
		{
			get
			{
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public byte[] bytes => (byte[])m_Bytes.Clone();

		public override string ToString() => text;
	}
}
