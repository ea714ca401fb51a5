/*
 * Converts image files named on the command line into 16-bit RGB565 pixel data, written either as
 * C source arrays (.c) or as raw binary (.raw). Main turns a file spec, which may hold wildcards,
 * into a list of file names plus one input directory. parseParameters then reads the remaining
 * arguments into static fields that Main checks and the two converters read, so it must run before
 * either converter. Each converter loads one image from that directory and walks its pixels row by
 * row. It packs each pixel into 5-6-5 bits and writes a file named after the input into the output
 * directory, replacing any file already there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using ImgConv.My;

namespace ImgConv;


/// <summary>
/// Holds all state in static fields shared by Main, parseParameters and the converters, so each run
/// handles one command line.
/// </summary>
internal static class Module1
{

	public const string Version = "v1.2";

	/// <summary>
	/// The first command-line argument as given, possibly with a directory part and wildcards.
	/// </summary>
	private static string filespec;

	/// <summary>
	/// Input directory; the converters join it with each bare file name collected by Main.
	/// </summary>
	private static string filepath;

	private static Bitmap _bitmap;

	/// <summary>
	/// Output mode set by parseParameters: 'N' means neither /c nor /r was seen, 'C' or 'R' means
	/// exactly one was seen, and 'E' means both were seen or one was repeated.
	/// </summary>
	private static char convertto = 'N';

	/// <summary>
	/// Only "AVR", "ARM" or "PIC32" can be stored here, because parseParameters rejects other
	/// values.
	/// </summary>
	private static string targetPlatform = "AVR";

	/// <summary>
	/// Evaluated once when the type is initialised, so it is the working directory at startup
	/// unless /o replaces it.
	/// </summary>
	private static string outputpath = Directory.GetCurrentDirectory();

	[STAThread]
	public static void Main(string[] args)
	{
		Console.WriteLine("---------------------------------------------------------------------------");
		Console.WriteLine("ImgConv " + Version + " - (C)2013-2015 Jon Sample");
		Console.WriteLine("---------------------------------------------------------------------------");
		Console.WriteLine("This tool is licensed under a CC BY-NC-SA 3.00 (Creative Commons");
		Console.WriteLine("Attribution-NonCommercial-ShareAlike 3.0 Unported) license.");
		Console.WriteLine("For more information see: http://creativecommons.org/licenses/by-nc-sa/3.0/");
		Console.WriteLine("---------------------------------------------------------------------------");
		Console.WriteLine();
		if (args.Length == 0)
		{
			displayHelp();
			return;
		}
		if (Operators.CompareString(args[0], "/?", TextCompare: false) == 0)
		{
			displayHelp();
			return;
		}
		filespec = args[0];
		List<string> filenames = new List<string>();
		// A spec with a directory or volume separator keeps its own directory; a bare name such as
		// "*.png" is resolved against the current directory.
		if (filespec.Contains(Conversions.ToString(Path.DirectorySeparatorChar)) | filespec.Contains(Conversions.ToString(Path.VolumeSeparatorChar)))
		{
			filepath = Path.GetDirectoryName(filespec);
		}
		else
		{
			filepath = Path.GetDirectoryName(Directory.GetCurrentDirectory() + Conversions.ToString(Path.DirectorySeparatorChar) + filespec);
		}
		// Wildcards are matched only in the file-name part; a missing directory yields an empty
		// list instead of an exception.
		if (filespec.Contains("*") | filespec.Contains("?"))
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(filepath);
			FileInfo[] files = directoryInfo.Exists ? directoryInfo.GetFiles(Path.GetFileName(filespec)) : new FileInfo[0];
			foreach (FileInfo fileInfo in files)
			{
				// Only the bare name is kept; the converters rebuild the full path from filepath.
				filenames.Add(fileInfo.Name);
			}
		}
		else if (File.Exists(filespec))
		{
			filenames.Add(Path.GetFileName(filespec));
		}
		// This check comes after the file lookup, so a lone file spec prints this message even
		// when no file matches.
		if (args.Length < 2)
		{
			Console.WriteLine("Too few parameters...");
			return;
		}
		parseParameters(args);
		// Mode errors are reported before the empty-file-list check, so a bad option wins over "No
		// matching files".
		switch (convertto)
		{
		case 'N':
			Console.WriteLine("--> ERROR: Missing either /c or /r...");
			return;
		
		case 'E':
			Console.WriteLine("--> ERROR: Use either /c or /r, not both...");
			return;
		
		case 'C':
			Console.WriteLine("Converting to    : .c array files");
			break;
		
		case 'R':
			Console.WriteLine("Converting to    : .raw files");
			break;
		}

		if (filenames.Count == 0)
		{
			Console.WriteLine("No matching files found...");
			return;
		}
		Console.WriteLine("Target platform  : " + targetPlatform);
		Console.WriteLine();
		Console.WriteLine("Input directory  : " + filepath);
		Console.WriteLine("Output directory : " + outputpath);
		Console.WriteLine();
		Console.WriteLine("Processing file(s):");
		foreach (string filename in filenames)
		{
			// Only 'C' or 'R' can reach this loop, so every other value takes the raw branch.
			if (Operators.CompareString(Conversions.ToString(convertto), "C", TextCompare: false) == 0)
			{
				convertToC(filename);
			}
			else
			{
				convertToRaw(filename);
			}
		}
	}

	public static void displayHelp()
	{
		Console.WriteLine("Usage:");
		Console.WriteLine("      ImgConv <filespec> /c|r [/o <path>] [/t AVR|ARM|PIC32]");
		Console.WriteLine();
		Console.WriteLine("<filespec>:  File(s) to convert");
		Console.WriteLine("parameters:  /c            - Create output as .c array files");
		Console.WriteLine("             /r            - Create output as .raw files");
		Console.WriteLine("             /o <path>     - Set the output directory to <path>");
		Console.WriteLine("             /t <platform> - Select target platform");
		Console.WriteLine("                             AVR  : Most Arduinos, Bobuino");
		Console.WriteLine("                             ARM  : Arduino Due, Teensy, TI CC3200 LaunchPad");
		Console.WriteLine("                             PIC32: All chipKit boards");
		Console.WriteLine();
		Console.WriteLine("You must specify either /c or /r. All other parameters are optional.");
		Console.WriteLine("If /o is omitted the current directory will be used for output.");
		Console.WriteLine("If /t is omitted the target platform will be set to AVR.");
	}

	public static void parseParameters(string[] args)
	{
		// Starts at 1 because args[0] is the file spec; options may come in any order.
		for (int i = 1; i < args.Length; i++)
		{
			// Only the first two characters of each option are compared, so "/color" also counts
			// as /c.
			string option = Strings.Left(args[i].ToLower(), 2);
			if (Operators.CompareString(option, "/c", TextCompare: false) == 0)
			{
				if (Operators.CompareString(Conversions.ToString(convertto), "N", TextCompare: false) == 0)
				{
					convertto = 'C';
				}
				else
				{
					convertto = 'E';
				}
				continue;
			}
			if (Operators.CompareString(option, "/r", TextCompare: false) == 0)
			{
				if (Operators.CompareString(Conversions.ToString(convertto), "N", TextCompare: false) == 0)
				{
					convertto = 'R';
				}
				else
				{
					convertto = 'E';
				}
				continue;
			}
			if (Operators.CompareString(option, "/o", TextCompare: false) == 0)
			{
				// The value is consumed (i++) only when the directory exists; otherwise the next
				// argument is read again as an option, so "/o missing" also prints "Unknown
				// parameter mi".
				if (i < args.Length - 1)
				{
					if (Directory.Exists(args[i + 1]))
					{
						outputpath = args[i + 1];
						i++;
					}
					else
					{
						Console.WriteLine("WARNING: Output directory " + args[i + 1] + " does not exist. Using default output directory.");
					}
				}
				else
				{
					Console.WriteLine("WARNING: Output directory missing. Using default output directory.");
				}
				continue;
			}
			if (Operators.CompareString(option, "/t", TextCompare: false) == 0)
			{
				if (i < args.Length - 1)
				{
					// The value is compared case-insensitively by upper-casing it, and the
					// upper-case form is stored.
					if ((Operators.CompareString(args[i + 1].ToUpper(), "AVR", TextCompare: false) == 0) | (Operators.CompareString(args[i + 1].ToUpper(), "ARM", TextCompare: false) == 0) | (Operators.CompareString(args[i + 1].ToUpper(), "PIC32", TextCompare: false) == 0))
					{
						targetPlatform = args[i + 1].ToUpper();
						i++;
					}
					else
					{
						Console.WriteLine("WARNING: Unknown target platform " + args[i + 1] + " will be ignored. Using default target platform.");
					}
				}
				else
				{
					Console.WriteLine("WARNING: Target platform missing. Using default target platform.");
				}
			}
			else
			{
				Console.WriteLine("WARNING: Unknown parameter " + Strings.Left(args[i], 2));
			}
		}
	}

	/// <summary>
	/// Left-pads the hex text with zeros to at least the given digits; longer values are kept
	/// whole, e.g. ToHex(0x12345, 4) gives 12345.
	/// </summary>
	private static string ToHex(int value, int digits = 2)
	{
		string hex = Conversion.Hex(value);
		while (hex.Length < digits)
		{
			hex = "0" + hex;
		}
		return hex;
	}

	public static void convertToC(string filename)
	{
		bool failed = false;
		int y;
		int x;
		Bitmap bitmap;
		int pixelIndex;
		string path = outputpath + Conversions.ToString(Path.DirectorySeparatorChar) + Path.GetFileNameWithoutExtension(filename) + ".c";
		Console.Write("  0% " + filename);
		Console.CursorLeft = 0;
		try
		{
			// Any load failure, such as a non-image file, skips this file without creating output.
			bitmap = new Bitmap(filepath + Conversions.ToString(Path.DirectorySeparatorChar) + filename);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Console.WriteLine("     ");
			Console.WriteLine("     ^^ ERROR: Not a supported image format");
			ProjectData.ClearProjectError();
			return;
		}
		int whiteRun = 0;
		bool modified = false;
		string output = "// Generated by  : ImgConv " + Version + "\r\n";
		output = output + "// Generated from: " + filename + "\r\n";
		output = output + "// Time generated: " + Conversions.ToString(DateAndTime.Now) + "\r\n";
		output = output + "// Dimensions    : " + bitmap.Width + "x" + bitmap.Height + " pixels\r\n";
		// Two bytes per pixel, e.g. 100x50 gives "10,000 Bytes".
		output = output + "// Size          : " + (bitmap.Width * bitmap.Height * 2).ToString("#,##0 Bytes") + "\r\n\r\n";
		if (Operators.CompareString(targetPlatform, "AVR", TextCompare: false) == 0)
		{
			output += "#include <avr/pgmspace.h>\r\n\r\n";
			// The array takes the input name without extension, and its length is given in hex;
			// e.g. 100x50 = 5000 gives [0x1388].
			output = output + "const unsigned short " + Path.GetFileNameWithoutExtension(filename) + "[0x" + ToHex(bitmap.Width * bitmap.Height) + "] PROGMEM ={\r\n";
		}
		else
		{
			output = output + "const unsigned short " + Path.GetFileNameWithoutExtension(filename) + "[0x" + ToHex(bitmap.Width * bitmap.Height) + "] ={\r\n";
		}
		// An old output file is removed first; if that fails, writing is skipped and the final
		// 100% line is suppressed.
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("     ");
				Console.WriteLine("--> ERROR: Could not delete old file: " + path);
				failed = true;
				ProjectData.ClearProjectError();
			}
		}
		if (!failed)
		{
			StreamWriter streamWriter = null;
			try
			{
				streamWriter = new StreamWriter(path, true);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("     ");
				Console.WriteLine("--> ERROR: Could not create file: " + path);
				ProjectData.ClearProjectError();
				bitmap.Dispose();
				return;
			}
			try
			{
				streamWriter.Write(output);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("     ");
				Console.WriteLine("--> ERROR: Could not write to file: " + path);
				ProjectData.ClearProjectError();
			}
			int column = 0;
			output = "";
			for (y = 0; y < bitmap.Height; y++)
			{
				for (x = 0; x < bitmap.Width; x++)
				{
					pixelIndex = y * bitmap.Width + x;
					if (failed)
					{
						break;
					}
					// Progress is printed about every 1% of pixels (at least every pixel); e.g.
					// 5000 pixels prints at every 50th. The number is padded to three columns and
					// the cursor returned to column 0 so the next update overwrites it.
					if (pixelIndex % Math.Max(1, (int)Math.Round((double)bitmap.Height * bitmap.Width / 100.0)) == 0)
					{
						int percent = (int)Math.Round(pixelIndex * 100.0 / (bitmap.Height * bitmap.Width));
						string percentText = Conversions.ToString(percent);
						if (percentText.Length == 1)
						{
							Console.Write("  ");
						}
						if (percentText.Length == 2)
						{
							Console.Write(" ");
						}
						Console.Write(percentText + "%");
						Console.CursorLeft = 0;
					}
					Color pixel = bitmap.GetPixel(x, y);
					int r = pixel.R;
					int g = pixel.G;
					int b = pixel.B;
					// Keeps the top 5 bits of red at bits 11-15, the top 6 of green at 5-10 and
					// the top 5 of blue at 0-4; e.g. r=255, g=128, b=64 gives 0xF800 + 0x400 + 0x8
					// = 0xFC08.
					ushort value = (ushort)(((r & 0xF8) << 8) + ((g & 0xFC) << 3) + ((b & 0xF8) >> 3));
					// 65535 arises when red and blue are at least 248 and green at least 252. The
					// run is counted only for AVR and is not reset at row ends, so it spans rows.
					if (value == 65535 && Operators.CompareString(targetPlatform, "AVR", TextCompare: false) == 0)
					{
						whiteRun++;
					}
					else
					{
						whiteRun = 0;
					}
					// Every 64th consecutive 65535 value is written as 63454 and the count
					// restarts, so no run of 65535 in the output reaches 64.
					if (whiteRun == 64)
					{
						value = 63454;
						whiteRun = 0;
						modified = true;
					}
					output = output + "0x" + ToHex(value, 4);
					output += ", ";
					column++;
					// After every 16 values the line is closed with a running count of pixels
					// written so far and flushed; e.g. the 16th pixel (index 15) ends with "//
					// 0x0010 (16)".
					if (column == 16)
					{
						output = output + "  // 0x" + ToHex(pixelIndex + 1, 4) + " (" + (pixelIndex + 1) + ")";
						output += "\r\n";
						try
						{
							streamWriter.Write(output);
						}
						catch (Exception ex)
						{
							ProjectData.SetProjectError(ex);
							Console.WriteLine("     ");
							Console.WriteLine("--> ERROR: Could not write to file: " + path);
							failed = true;
							ProjectData.ClearProjectError();
						}
						output = "";
						column = 0;
					}
				}
			}
			try
			{
				// Writes any partial last line together with the closing brace, so the last value
				// keeps its trailing comma.
				output += "};\r\n";
				streamWriter.Write(output);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("     ");
				Console.WriteLine("--> ERROR: Could not write to file: " + path);
				ProjectData.ClearProjectError();
			}
			streamWriter.Close();
		}
		if (!failed)
		{
			Console.WriteLine("100%");
		}
		// Triggers for AVR once the array reaches 32768 bytes, e.g. a 128x128 image.
		if (bitmap.Width * bitmap.Height * 2 >= 32768 && Operators.CompareString(targetPlatform, "AVR", TextCompare: false) == 0)
		{
			Console.WriteLine("     ^^ WARNING: The array produced is too large to properly compile.");
		}
		bitmap.Dispose();
		if (modified && !failed)
		{
			Console.WriteLine("     ^^ NOTE: The image has been modified slightly to bypass a bug in AVRdude. The modification should not be noticable.");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
	public static void convertToRaw(string filename)
	{
		Bitmap bitmap;
		string path = outputpath + Conversions.ToString(Path.DirectorySeparatorChar) + Path.GetFileNameWithoutExtension(filename) + ".raw";
		Console.Write("  0% " + filename);
		Console.CursorLeft = 0;
		try
		{
			bitmap = new Bitmap(filepath + Conversions.ToString(Path.DirectorySeparatorChar) + filename);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Console.WriteLine("     ");
			Console.WriteLine("     ^^ ERROR: Not a supported image format");
			ProjectData.ClearProjectError();
			return;
		}
		// Reserves an unused file number for the file-number based file functions below; it is
		// released by FileClose at the end.
		int fileNumber = FileSystem.FreeFile();
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("     ");
				Console.WriteLine("--> ERROR: Could not delete old file: " + path);
				ProjectData.ClearProjectError();
				bitmap.Dispose();
				return;
			}
		}
		try
		{
			// Binary mode writes each FilePut value as its bytes only, with no header or record
			// framing.
			FileSystem.FileOpen(fileNumber, path, OpenMode.Binary, OpenAccess.Default, OpenShare.Default, -1);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Console.WriteLine("     ");
			Console.WriteLine("--> ERROR: Could not create file: " + path);
			ProjectData.ClearProjectError();
			bitmap.Dispose();
			return;
		}
		for (int y = 0; y < bitmap.Height; y++)
		{
			for (int x = 0; x < bitmap.Width; x++)
			{
				int pixelIndex = y * bitmap.Width + x;
				if (pixelIndex % Math.Max(1, (int)Math.Round((double)bitmap.Height * bitmap.Width / 100.0)) == 0)
				{
					int percent = (int)Math.Round(pixelIndex * 100.0 / (bitmap.Height * bitmap.Width));
					string percentText = Conversions.ToString(percent);
					if (percentText.Length == 1)
					{
						Console.Write("  ");
					}
					if (percentText.Length == 2)
					{
						Console.Write(" ");
					}
					Console.Write(percentText + "%");
					Console.CursorLeft = 0;
				}
				Color pixel = bitmap.GetPixel(x, y);
				int r = pixel.R;
				int g = pixel.G;
				int b = pixel.B;
				ushort value = (ushort)(((r & 0xF8) << 8) + ((g & 0xFC) << 3) + ((b & 0xF8) >> 3));
				// Each pixel is written high byte first, so the file is exactly 2 x width x height
				// bytes with no header.
				FileSystem.FilePut(fileNumber, (byte)(value >> 8));
				FileSystem.FilePut(fileNumber, (byte)(value & 0xFF));
			}
		}
		bitmap.Dispose();
		FileSystem.FileClose(fileNumber);
		Console.WriteLine("100%");
	}
}
