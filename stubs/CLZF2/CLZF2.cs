// Stand-in for the CLZF2 snippet (LZF compression): the plain LZF block format, no header.
using System;

public static class CLZF2
{
	const int HashLog = 14;
	const int MaxOffset = 1 << 13;
	const int MaxRef = (1 << 8) + (1 << 3);
	const int MaxLiteral = 1 << 5;

	/// <summary>
	/// LZF-compresses the bytes: literal runs (control 0..31 = length-1) and back references
	/// (3 bits length-2, 7 meaning an extra length byte; 13 bits offset-1).
	/// </summary>
	public static byte[] Compress(byte[] input)
	{
		int length = input.Length;
		byte[] output = new byte[length + length / 16 + 64];
		int[] table = new int[1 << HashLog];
		for (int i = 0; i < table.Length; i++) {
			table[i] = -1;
		}
		int ip = 0, op = 1, lit = 0;
		while (ip + 2 < length) {
			uint v = (uint)((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]);
			int h = (int)((v * 2654435761u) >> (32 - HashLog));
			int reference = table[h];
			table[h] = ip;
			int off = ip - reference - 1;
			if (reference >= 0 && off < MaxOffset && input[reference] == input[ip]
				&& input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2]) {
				int len = 3;
				int maxLen = Math.Min(MaxRef, length - ip);
				while (len < maxLen && input[reference + len] == input[ip + len]) {
					len++;
				}
				if (lit > 0) {
					output[op - lit - 1] = (byte)(lit - 1);
				} else {
					op--;
				}
				len -= 2;
				if (len < 7) {
					output[op++] = (byte)((off >> 8) + (len << 5));
				} else {
					output[op++] = (byte)((off >> 8) + (7 << 5));
					output[op++] = (byte)(len - 7);
				}
				output[op++] = (byte)off;
				ip += len + 2;
				lit = 0;
				op++;
				continue;
			}
			output[op++] = input[ip++];
			if (++lit == MaxLiteral) {
				output[op - lit - 1] = (byte)(lit - 1);
				lit = 0;
				op++;
			}
		}
		while (ip < length) {
			output[op++] = input[ip++];
			if (++lit == MaxLiteral) {
				output[op - lit - 1] = (byte)(lit - 1);
				lit = 0;
				op++;
			}
		}
		if (lit > 0) {
			output[op - lit - 1] = (byte)(lit - 1);
		} else {
			op--;
		}
		byte[] result = new byte[op];
		Array.Copy(output, result, op);
		return result;
	}

	public static byte[] Decompress(byte[] input)
	{
		byte[] output = new byte[Math.Max(64, input.Length * 2)];
		int ip = 0, op = 0;
		while (ip < input.Length) {
			int ctrl = input[ip++];
			if (ctrl < 32) {
				int run = ctrl + 1;
				if (ip + run > input.Length) {
					throw new FormatException("LZF literal runs past the input");
				}
				Grow(ref output, op + run);
				Array.Copy(input, ip, output, op, run);
				ip += run;
				op += run;
			} else {
				int len = ctrl >> 5;
				if (len == 7) {
					len += input[ip++];
				}
				int reference = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
				if (reference < 0) {
					throw new FormatException("LZF reference before the output start");
				}
				len += 2;
				Grow(ref output, op + len);
				for (int i = 0; i < len; i++) {
					output[op++] = output[reference++];
				}
			}
		}
		byte[] result = new byte[op];
		Array.Copy(output, result, op);
		return result;
	}

	static void Grow(ref byte[] buffer, int needed)
	{
		if (needed > buffer.Length) {
			Array.Resize(ref buffer, Math.Max(needed, buffer.Length * 2));
		}
	}
}
