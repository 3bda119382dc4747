// Stand-in for the CLZF compression helper (LZF, global class CLZF): real LZF compression, written from the
// LZF format. The output is a run of chunks: a literal chunk is a byte 000LLLLL followed by L+1 bytes; a
// back reference is a byte LLLOOOOO (L = length-2, 1..7), one more byte of length-9 when L is 7, then a byte
// with the low 8 bits of the offset; the match starts offset+1 bytes before the current output end.
using System.Collections.Generic;

public static class CLZF
{
	private const int HashBits = 14;
	private const int MaxLiteral = 32;
	private const int MaxOffset = 1 << 13;
	private const int MaxMatch = (1 << 8) + (1 << 3);

	public static byte[] Compress(byte[] input)
	{
		var output = new List<byte>(input.Length + input.Length / 16 + 2);
		var table = new int[1 << HashBits];
		for (int i = 0; i < table.Length; i++)
			table[i] = -1;

		int literalStart = 0;
		int ip = 0;
		while (ip + 2 < input.Length) {
			int hash = (int)((uint)((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]) * 2654435761u >> (32 - HashBits));
			int reference = table[hash];
			table[hash] = ip;
			int offset = ip - reference - 1;
			if (reference >= 0 && offset < MaxOffset
				&& input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2]) {
				int maxLength = System.Math.Min(MaxMatch, input.Length - ip);
				int length = 3;
				while (length < maxLength && input[reference + length] == input[ip + length])
					length++;
				WriteLiterals(output, input, literalStart, ip);
				int code = length - 2;
				if (code < 7) {
					output.Add((byte)((code << 5) | (offset >> 8)));
				} else {
					output.Add((byte)((7 << 5) | (offset >> 8)));
					output.Add((byte)(code - 7));
				}
				output.Add((byte)offset);
				ip += length;
				literalStart = ip;
			} else {
				ip++;
			}
		}
		WriteLiterals(output, input, literalStart, input.Length);
		return output.ToArray();
	}

	private static void WriteLiterals(List<byte> output, byte[] input, int start, int end)
	{
		while (start < end) {
			int count = System.Math.Min(MaxLiteral, end - start);
			output.Add((byte)(count - 1));
			for (int i = 0; i < count; i++)
				output.Add(input[start + i]);
			start += count;
		}
	}
}
