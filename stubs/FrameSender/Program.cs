// Stand-in for the serial device that SerialImage displays: it sends an image of its own, a
// diagonal gradient, line by line in the frames that MainWindow.com_DataReceived reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace FrameSender
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("usage: FrameSender PORT GRAY1|GRAY4|GRAY8|RGB565 WIDTH HEIGHT [BAUD=115200]");
				return 1;
			}
			string format = args[1];
			int width = int.Parse(args[2]);
			int height = int.Parse(args[3]);
			int baudRate = args.Length > 4 ? int.Parse(args[4]) : 115200;
			using (SerialPort port = new SerialPort(args[0], baudRate))
			using (Stream stream = Open(port))
			{
				for (int y = 0; y < height; y++)
				{
					byte[] frame = Frame(y, Line(format, y, width, height));
					stream.Write(frame, 0, frame.Length);
					stream.Flush();
					Thread.Sleep(30);
				}
			}
			return 0;
		}

		private static Stream Open(SerialPort port)
		{
			try
			{
				port.Open();
				return port.BaseStream;
			}
			catch (IOException) when (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// Mono sets the DTR line on open, and a pty, such as one end of a socat pair, has
				// no such line: the bytes are written to it as to a file.
				return new FileStream(port.PortName, FileMode.Open, FileAccess.Write);
			}
		}

		// One line packed the way MainWindow unpacks it: GRAY1 and GRAY4 first pixel in the high
		// bits, RGB565 high byte first.
		private static byte[] Line(string format, int y, int width, int height)
		{
			List<byte> line = new List<byte>();
			for (int x = 0; x < width; x++)
			{
				int gray = (x + y) * 256 / (width + height);
				switch (format)
				{
					case "GRAY1":
						if (x % 8 == 0) line.Add(0);
						if (gray >= 128) line[line.Count - 1] |= (byte)(0x80 >> (x % 8));
						break;
					case "GRAY4":
						if (x % 2 == 0) line.Add((byte)(gray >> 4 << 4));
						else line[line.Count - 1] |= (byte)(gray >> 4);
						break;
					case "GRAY8":
						line.Add((byte)gray);
						break;
					case "RGB565":
						int pixel = (gray >> 3) << 11 | (gray >> 2) << 5 | (255 - gray) >> 3;
						line.Add((byte)(pixel >> 8));
						line.Add((byte)pixel);
						break;
					default:
						throw new ArgumentException("unknown format " + format);
				}
			}
			return line.ToArray();
		}

		// A5 5A, the whole frame's length (little-endian), command 01, the line index
		// (little-endian), the payload, AA.
		private static byte[] Frame(int lineIndex, byte[] payload)
		{
			int length = payload.Length + 8;
			List<byte> frame = new List<byte> { 0xA5, 0x5A, (byte)length, (byte)(length >> 8), 0x01, (byte)lineIndex, (byte)(lineIndex >> 8) };
			frame.AddRange(payload);
			frame.Add(0xAA);
			return frame.ToArray();
		}
	}
}
