/*
 * Reads board-view files of several layouts into a BoardDataSet of contour points, parts, pins,
 * nails and nets. The constructor records the given path as a file and its folder, or as a folder
 * alone, and sets Error when neither exists. GetData calls DetectFormat, which picks a format from
 * the extension and, for several extensions, from a marker found in the file, then hands off to
 * one GetDataFrom method. Each of those reads its source as text or binary and adds rows to a
 * fresh data set, and most finish by calling Normalize with their own flip and rotation settings.
 * GetData catches any exception, stores its text in Error and returns null.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data.Common;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zlib = Ionic.Zlib.ZlibStream;

namespace BoardViewer
{
	/// <summary>
	/// Holds the chosen path between calls. BoardviewFile and BoardviewDir are set once by the
	/// constructor and read by every parser, and Error carries the latest failure message back to
	/// the caller.
	/// </summary>
	class FileParser
	{
		/// <summary>
		/// Section of the source a parser is reading. The text parsers set it when they meet a
		/// section header line and switch on it for every later row.
		/// </summary>
		private enum DataType
		{
			Unknown,
			Contour,
			Nets,
			Parts,
			Nails,
			Pins,
			Shapes
		}

		/// <summary>
		/// Formats DetectFormat can report. Unknown means no rule matched or the file was refused
		/// before detection.
		/// </summary>
		public enum FileFormat
		{
			Unknown,
			Tsict,
			Toptest,
			BV,
			TestLink,
			Honhan,
			Castw,
			CAD,
			CAD_MSI,
			Allegro,
			FZ,
			F2B
		}

		/// <summary>
		/// Side markers as they appear in text and database rows. Where only topSideAbbr is
		/// compared, anything else counts as bottom.
		/// </summary>
		private const string topSideAbbr = "(T)";
		private const string bottomSideAbbr = "(B)";

		/// <summary>
		/// Null while nothing has failed. Set by the constructor, DetectFormat, GetDataFromTsict
		/// and GetData, which keeps an earlier message instead of replacing it with its generic
		/// one.
		/// </summary>
		public string Error;
		/// <summary>
		/// The five .asc files of a Tsict set, read in this order by GetDataFromTsict. Parts are
		/// read before pins look them up by name, and nets before pins resolve their net names.
		/// </summary>
		private string[] TsictFileNames = { "format", "parts", "nets", "pins", "nails" };

		public FileInfo BoardviewFile;
		public DirectoryInfo BoardviewDir;

		/// <summary>
		/// Tests the path as a file first and as a directory only if that fails. For a file,
		/// BoardviewDir becomes its folder so sibling files can be found. When neither exists, only
		/// Error is set and both fields stay null, so DetectFormat later returns Unknown.
		/// </summary>
		public FileParser(string filePath)
		{
			FileInfo tFile = new FileInfo(filePath);
			DirectoryInfo tDir = new DirectoryInfo(filePath);

			if (!tFile.Exists)
			{
				if (!tDir.Exists)
				{
					Error = "Файл или папка не существует";
					return;
				}
				else
				{
					BoardviewDir = tDir;
				}
			}
			else
			{
				BoardviewFile = tFile;
				BoardviewDir = tFile.Directory;
			}
		}

		/// <summary>
		/// Chooses the format from the lower-cased extension. For .brd, .bdv, .bv, .cad and .f2b it
		/// also needs a marker found anywhere in the file through FileSearchString or
		/// FileSearchData. A directory path is accepted only as a Tsict set, and only when every
		/// name in TsictFileNames exists there as an .asc file.
		/// </summary>
		private FileFormat DetectFormat()
		{
			FileFormat fileFormat = FileFormat.Unknown;

			if (BoardviewFile != null)
			{
				string extToLower = BoardviewFile.Extension.ToLower();
				// Files over 104857600 bytes (100 MiB) are refused before any search, because each
				// marker search reads the file one byte at a time.
				if (BoardviewFile.Length > 104857600)
				{
					Error = "Файл слишком большой.";
					return fileFormat;
				}

				switch (extToLower)
				{
					case ".brd":
						// The .brd checks run in order and stop at the first hit, so a file
						// holding the text marker is Toptest even if it also holds one of the byte
						// patterns. A .brd file that matches none of them stays Unknown.
						if (FileSearchString(BoardviewFile.FullName, "BRDOUT:") != -1)
							fileFormat = FileFormat.Toptest;
						else if (FileSearchData(BoardviewFile.FullName, new byte[] { 0x23, 0xE2, 0x63, 0x28, 0xE4, 0xA6, 0x64, 0x26 }) != -1)
							fileFormat = FileFormat.TestLink;
						else if (FileSearchData(BoardviewFile.FullName, new byte[] { 0x0C, 0x0A, 0x12, 0x00 }) != -1)
							fileFormat = FileFormat.Allegro;
						break;

					case ".bdv":
						if (FileSearchString(BoardviewFile.FullName, "dd:1.3?,r?-=bb") != -1)
							fileFormat = FileFormat.Honhan;
						break;

					case ".asc":
					case ".bom":
						foreach (string fileName in TsictFileNames)
						{
							if (BoardviewDir.GetFiles(fileName + ".asc").Length == 0)
								break;
						}
						// Any .asc or .bom file is classed as Tsict. GetDataFromTsict reports a
						// missing sibling file itself.
						fileFormat = FileFormat.Tsict;
						break;

					case ".bv":
						if (FileSearchString(BoardviewFile.FullName, "Standard Jet DB") != -1)
							fileFormat = FileFormat.BV;
						break;

					// These extensions are not checked for content. GetDataFromCastw builds both
					// sibling file names from the chosen file's base name.
					case ".lst":
					case ".cst":
						fileFormat = FileFormat.Castw;
						break;

					// A .cad file is tested for the first marker before the second, and stays
					// Unknown when it has neither.
					case ".cad":
						if (FileSearchString(BoardviewFile.FullName, "Nets Information") != -1)
							fileFormat = FileFormat.CAD;
						else if (FileSearchString(BoardviewFile.FullName, "$HEADER") != -1)
							fileFormat = FileFormat.CAD_MSI;
						break;

					case ".fz":
						fileFormat = FileFormat.FZ;
						break;

					case ".f2b":
						if (FileSearchString(BoardviewFile.FullName, "CTraceList") != -1)
							fileFormat = FileFormat.F2B;
						break;
				}
			}
			else if (BoardviewDir != null)
			{
				// Stops at the first missing file and names it in Error.
				foreach (string fileName in TsictFileNames)
				{
					if (BoardviewDir.GetFiles(fileName + ".asc").Length == 0)
					{
						Error = $"Не найден необходимый файл \"{fileName}.asc\".";
						return fileFormat;
					}
				}
				fileFormat = FileFormat.Tsict;
			}

			return fileFormat;
		}

		/// <summary>
		/// Only public entry point for reading. It returns null when the format is Unknown or when
		/// a parser throws; in the second case Error holds the exception's full text. A parser can
		/// also return a partly filled set while setting Error, as GetDataFromTsict does when a
		/// file is missing.
		/// </summary>
		public BoardDataSet GetData()
		{
			FileFormat format = DetectFormat();
			BoardDataSet data = null;
			try
			{
				switch (format)
				{
					case FileFormat.BV:
						data = GetDataFromBV(); break;
					case FileFormat.Honhan:
						data = GetDataFromHonhan(); break;
					case FileFormat.TestLink:
						data = GetDataFromTestLink(); break;
					case FileFormat.Tsict:
						data = GetDataFromTsict(); break;
					case FileFormat.Toptest:
						data = GetDataFromToptest(); break;
					case FileFormat.Castw:
						data = GetDataFromCastw(); break;
					case FileFormat.CAD:
						data = GetDataFromCAD(); break;
					case FileFormat.CAD_MSI:
						data = GetDataFromCAD_MSI(); break;
					case FileFormat.Allegro:
						data = GetDataFromAllegro(); break;
					case FileFormat.FZ:
						data = GetDataFromFZ(); break;
					default:
						// Keeps the more specific message from the constructor or DetectFormat
						// when one was set.
						Error = Error ?? "Формат файла не распознан.";
						break;
				}
			}
			catch (Exception e)
			{
				Error = e.ToString();
			}
			return data;
		}

		/// <summary>
		/// Reads a Jet database through an OLE DB connection, one table at a time in a fixed order:
		/// Layout gives contour points, Pin gives parts and pins, Nail gives nails. Columns are
		/// read by ordinal, so the table layouts must match these positions. Coordinates are
		/// multiplied by 1000 and truncated to int, so 1.2345 becomes 1234.
		/// </summary>
		private BoardDataSet GetDataFromBV()
		{
			var data = new BoardDataSet();

			// The configuration may name another OLE DB provider for Jet.
			DbProviderFactory factory = DbProviderFactories.GetFactory(System.Configuration.ConfigurationManager.AppSettings["OleDbProvider"] ?? "System.Data.OleDb");
			using (var connection = factory.CreateConnection())
			{
				connection.ConnectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={BoardviewFile.FullName}";
				connection.Open();
				var command = factory.CreateCommand();
				command.Connection = connection;

				command.CommandText = "SELECT * FROM Layout;";
				DbDataReader reader = command.ExecuteReader();
				if (reader.HasRows)
				{
					while (reader.Read())
					{
						// Layout columns are X, Y and radius, and the radius is truncated to
						// short.
						data.Contour.AddContourRow(
							(int)(reader.GetDouble(0) * 1000),
							(int)(reader.GetDouble(1) * 1000),
							(short)reader.GetDouble(2));
					}
				}
				reader.Close();

				command.CommandText = "SELECT * FROM Pin;";
				reader = command.ExecuteReader();
				if (reader.HasRows)
				{
					while (reader.Read())
					{
						var newPin = data.Pins.NewPinsRow();
						// Column 1 holds the side marker. Column 6 is 0 for a pin that can be
						// reached from both sides.
						bool onTop = reader.GetString(1) == topSideAbbr;
						int bothSide = reader.GetInt16(6);

						string partName = reader.GetString(0);
						int partId;
						// A part is created when its name is first seen, taking the side of that
						// first pin. Later pins with the same name reuse its id.
						if ((partId = data.GetPartIdByName(partName)) == -1)
						{
							var newPart = data.Parts.NewPartsRow();
							newPart.Name = partName;
							newPart.OnTop = onTop;
							data.Parts.AddPartsRow(newPart);
							partId = newPart.Id;
						}

						newPin.PartId = partId;
						newPin.Num = reader.GetInt32(2).ToString();
						newPin.Name = reader.GetString(3);
						newPin.X = (int)(reader.GetFloat(4) * 1000);
						newPin.Y = (int)(reader.GetFloat(5) * 1000);
						newPin.OnTop = onTop;
						newPin.BothSide = bothSide == 0;
						newPin.NetId = data.GetNetIdByName(reader.GetString(7), true);
						data.Pins.AddPinsRow(newPin);
					}
				}
				reader.Close();

				command.CommandText = "SELECT * FROM Nail;";
				reader = command.ExecuteReader();
				if (reader.HasRows)
				{
					while (reader.Read())
					{
						// Nails go into the pins table, marked by IsNail and given no part id.
						// Their side is in column 5 and their net name in column 7.
						var newNail = data.Pins.NewPinsRow();
						newNail.X = (int)(reader.GetDouble(1) * 1000);
						newNail.Y = (int)(reader.GetDouble(2) * 1000);
						newNail.OnTop = reader.GetString(5) == topSideAbbr;
						newNail.IsNail = true;
						newNail.Name = reader.GetString(0);
						newNail.NetId = data.GetNetIdByName(reader.GetString(7), true);
						data.Pins.AddPinsRow(newNail);
					}
				}
				reader.Close();

				// Asks Normalize to invert the top side horizontally and to detect rotation
				// automatically.
				var normalizeRules = new BoardDataSet.NormalizeRules
				{
					InvertTopSide = true,
					InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
					AutoDetectRotation = true
				};
				data.Normalize(normalizeRules);
			}
			return data;
		}

		/// <summary>
		/// Reads an encoded text file whose lines DecodeHonhan decodes one at a time using the
		/// 1-based line number. Every line, blank ones included, is counted before decoding, so
		/// skipping a line earlier would change the decoding of all later lines. Section marker
		/// lines switch between contour, nails and pins, and within contour and nails a header row
		/// must be seen before any data rows are kept.
		/// </summary>
		private BoardDataSet GetDataFromHonhan()
		{
			var data = new BoardDataSet();
			var section = DataType.Unknown;

			bool contourHeaderRead = false;
			bool nailsHeaderRead = false;
			bool partHeaderRead = false;

			var format = CultureInfo.InvariantCulture.NumberFormat;

			// Carry the part from its Part header row to the pin rows that follow it.
			int currentPartId = 0;
			bool currentPartOnTop = false;

			// Side marker of the first pin read. It is set only once and decides which side
			// Normalize inverts.
			string firstPinSide = null;

			int line = 0;
			// ISO-8859-1 maps each byte to exactly one char, so DecodeHonhan gets back the file's
			// original bytes.
			using var sr = new StreamReader(BoardviewFile.FullName, Encoding.GetEncoding("iso-8859-1"));
			while (!sr.EndOfStream)
			{
				string row = sr.ReadLine();
				if (row == null)
					break;
				row = DecodeHonhan(row, ++line);
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row);

				// Section markers are matched on the decoded first word, and the marker row itself
				// is consumed.
				switch (words[0])
				{
					case "<<format.asc>>": section = DataType.Contour; continue;
					case "<<nails.asc>>": section = DataType.Nails; continue;
					case "<<pins.asc>>": section = DataType.Pins; continue;
				}

				switch (section)
				{
					case DataType.Contour:
						// Data rows count only after the X Y Radius header and only with exactly
						// three words. Convert.ToInt32 rounds to nearest, so 1.2346 becomes 1235,
						// unlike the truncation in GetDataFromBV.
						if (words.Length == 3 && words[0] == "X" && words[1] == "Y" && words[2] == "Radius")
						{
							contourHeaderRead = true;
						}
						else if (contourHeaderRead && words.Length == 3)
						{
							var newContourRow = data.Contour.NewContourRow();
							newContourRow.X = Convert.ToInt32(float.Parse(words[0], format) * 1000);
							newContourRow.Y = Convert.ToInt32(float.Parse(words[1], format) * 1000);
							newContourRow.Radius = (short)double.Parse(words[2], format);
							data.Contour.AddContourRow(newContourRow);
						}
						continue;

					case DataType.Nails:
						// Seven of the nails header's eleven words are checked. After the header,
						// rows with fewer than eight words are ignored.
						if (!nailsHeaderRead && words.Length == 11 && words[0] == "Nail" && words[1] == "X" && words[2] == "Y" && words[3] == "Type" && words[4] == "Grid" && words[5] == "T/B" && words[6] == "Net")
						{
							nailsHeaderRead = true;
						}
						else
						{
							if (!nailsHeaderRead || words.Length < 8)
								continue;

							var newNail = data.Pins.NewPinsRow();
							newNail.IsNail = true;
							newNail.Name = words[0];
							newNail.X = Convert.ToInt32(float.Parse(words[1], format) * 1000);
							newNail.Y = Convert.ToInt32(float.Parse(words[2], format) * 1000);
							// The net column is a numeric id with a leading #, so "#12" gives 12.
							// It is used as is and is not looked up by name.
							newNail.NetId = Convert.ToInt32(words[6].TrimStart('#'));
							newNail.OnTop = words[5] == topSideAbbr;
							data.Pins.AddPinsRow(newNail);
						}
						continue;

					case DataType.Pins:
						// A Part row holds Part, a name and a side marker. The part is created
						// only when the name is new.
						if (words.Length == 3 && words[0] == "Part")
						{
							if (words[2] == topSideAbbr || words[2] == bottomSideAbbr)
							{
								currentPartId = data.GetPartIdByName(words[1]);
								if (currentPartId == -1)
								{
									currentPartOnTop = words[2] == topSideAbbr;
									var newPart = data.Parts.NewPartsRow();
									newPart.Name = words[1];
									newPart.OnTop = currentPartOnTop;
									data.Parts.AddPartsRow(newPart);
									currentPartId = newPart.Id;
								}
								partHeaderRead = true;
								continue;
							}
						}
						// Pin rows hold number, name, X, Y, a both-side flag (0 means both sides)
						// and a net name.
						if (partHeaderRead)
						{
							int bothSide = Convert.ToInt32(words[4]);
							// If the first pin belongs to a top part and its flag is 1,
							// firstPinSide becomes the bottom marker. In every other case it
							// becomes the top marker.
							if (firstPinSide == null)
								firstPinSide = (currentPartOnTop && bothSide == 1) ? bottomSideAbbr : topSideAbbr;

							var newPin = data.Pins.NewPinsRow();
							newPin.Num = words[0];
							newPin.PartId = currentPartId;
							newPin.Name = words[1];
							newPin.X = Convert.ToInt32(float.Parse(words[2], format) * 1000);
							newPin.Y = Convert.ToInt32(float.Parse(words[3], format) * 1000);
							newPin.OnTop = currentPartOnTop;
							newPin.BothSide = bothSide == 0;
							newPin.NetId = data.GetNetIdByName(words[5], true);
							data.Pins.AddPinsRow(newPin);
						}
						continue;
				}
			}
			sr.Close();

			// At most one side is inverted, chosen by firstPinSide. When no pin was read, both
			// flags stay false.
			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = firstPinSide == topSideAbbr,
				InvertBottomSide = firstPinSide == bottomSideAbbr,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				InvertBottomDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				AutoDetectRotation = true
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads an encoded text file that DecodeTestLink decodes line by line, with no dependence
		/// on the line number. Sections cover contour, parts, pins and nails. Each parts row stores
		/// a side mask in partMasks, and pin rows refer to parts by a 1-based index into that list.
		/// Pins are numbered within each run of consecutive rows that share a part id.
		/// </summary>
		private BoardDataSet GetDataFromTestLink()
		{
			var data = new BoardDataSet();
			var section = DataType.Unknown;

			// Grows by one entry for every accepted parts row, including rows that create no part.
			var partMasks = new List<int>();
			int previousPartId = 0;
			// Running pin number within the current run of rows with the same part id.
			ushort pinNum = 0;

			using var sr = new StreamReader(BoardviewFile.FullName, Encoding.GetEncoding("iso-8859-1"));
			while (!sr.EndOfStream)
			{
				string row = sr.ReadLine();
				if (row == null)
					break;
				row = DecodeTestLink(row);
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row);

				// Both pins1: and parts: open the parts section, and both pins2: and pins: open
				// the pins section.
				switch (words[0].ToLower())
				{
					case "format:": section = DataType.Contour; continue;
					case "pins1:":
					case "parts:": section = DataType.Parts; continue;
					case "pins2:":
					case "pins:": section = DataType.Pins; continue;
					case "nails:": section = DataType.Nails; continue;
				}

				switch (section)
				{
					case DataType.Contour:
						if (words.Length != 2)
							continue;
						var newContourRow = data.Contour.NewContourRow();
						// Contour coordinates are whole integers and are not scaled.
						newContourRow.X = Convert.ToInt32(words[0]);
						newContourRow.Y = Convert.ToInt32(words[1]);
						data.Contour.AddContourRow(newContourRow);
						continue;

					case DataType.Parts:
						// Parts rows have three or seven words. Only the name and the mask are
						// read.
						if (words.Length != 3 && words.Length != 7)
							continue;

						string partName = words[0];
						int partMask = Convert.ToInt32(words[1]);
						partMasks.Add(partMask);

						// Rows whose name is "..." or a number still add their mask, so that
						// partMasks stays indexed by part id. They do not create a part.
						if (partName == "..." || Int32.TryParse(partName, out _)) //Part is numeric
							continue;

						var newPart = data.Parts.NewPartsRow();
						newPart.Name = partName;
						// Mask 1 or 5 means top; every other mask means bottom.
						newPart.OnTop = partMask == 1 || partMask == 5;
						data.Parts.AddPartsRow(newPart);
						continue;

					case DataType.Pins:
						if (words.Length != 5 && words.Length != 4)
							continue;

						// Part ids 3, 3, 3, 4 give pin numbers 1, 2, 3, 1.
						int partId = Convert.ToInt32(words[3]);
						if (previousPartId == partId)
							pinNum++;
						else
							pinNum = 1;

						var newPin = data.Pins.NewPinsRow();
						newPin.X = Convert.ToInt32(words[0]);
						newPin.Y = Convert.ToInt32(words[1]);
						// Part ids are 1-based, hence partMasks[partId - 1]. Rows whose part id
						// is lower than the previous row's get no part, side or number.
						if (partId >= previousPartId && partId > 0 && partId <= partMasks.Count)
						{
							int pinPartMask = partMasks[partId - 1];
							// PartId is assigned only when the id does not exceed the number of
							// parts created so far.
							if (partId <= data.Parts.Count)
								newPin.PartId = partId;
							newPin.OnTop = pinPartMask == 1 || pinPartMask == 5;
							// Mask 1 or 2 marks a pin that can be reached from both sides.
							newPin.BothSide = pinPartMask == 1 || pinPartMask == 2;
							newPin.Num = pinNum.ToString();
						}
						// Five-word rows name the net in their last word. Four-word rows give a
						// numeric net id in word 2.
						if (words.Length == 5)
							newPin.NetId = data.GetNetIdByName(words[4], true);
						else
							newPin.NetId = Convert.ToInt32(words[2]);
						data.Pins.AddPinsRow(newPin);
						previousPartId = partId;
						continue;

					case DataType.Nails:
						if (words.Length != 5)
							continue;

						// Nail rows hold nail number, X, Y, a side flag (1 is top) and a net name.
						var newNail = data.Pins.NewPinsRow();
						newNail.X = Convert.ToInt32(words[1]);
						newNail.Y = Convert.ToInt32(words[2]);
						newNail.IsNail = true;
						newNail.OnTop = Convert.ToInt32(words[3]) == 1;

						int netId = data.GetNetIdByName(words[4], false);
						// When the name lookup returns 0, a net is added with the nail number as
						// its id, and later nails on the same name reuse it.
						if (netId == 0)
						{
							netId = Convert.ToInt32(words[0]);
							data.Nets.AddNetsRow(netId, words[4]);
							newNail.NetId = netId;
						}
						else
						{
							newNail.NetId = netId;
						}
						data.Pins.AddPinsRow(newNail);
						continue;
				}
			}
			sr.Close();

			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				AutoDetectRotation = true
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads the five .asc files of a set from BoardviewDir in TsictFileNames order into one
		/// data set, each file with its own header check. Each file is found by prefix (name*.asc)
		/// and the first match is used. Its lower-cased base name picks the reader, so only a match
		/// whose name equals one of the five is read.
		/// </summary>
		private BoardDataSet GetDataFromTsict()
		{
			var data = new BoardDataSet();

			bool headerRead = false;
			var format = CultureInfo.InvariantCulture.NumberFormat;

			string firstPinSide = null;

			foreach (string fileName in TsictFileNames)
			{
				StreamReader sr = null;

				FileInfo[] files = BoardviewDir.GetFiles(fileName + "*.asc");
				if (files.Length == 0)
				{
					// A missing file ends the read: the data gathered so far is returned and Error
					// is set.
					Error = $"Файл \"{fileName}.asc\" не обнаружен.";
					return data;
				}

				switch (Path.GetFileNameWithoutExtension(files[0].Name).ToLower())
				{
					case "format":
						sr = files[0].OpenText();
						headerRead = false;
						while (!sr.EndOfStream)
						{
							string row = sr.ReadLine();
							if (row == null)
								break;
							row = row.Trim();
							if (row.Length == 0)
								continue;

							string[] words = GetWords(row);

							if (!headerRead && words.Length == 3 && words[0] == "X" && words[1] == "Y" && words[2] == "Radius")
							{
								headerRead = true;
							}
							else if (headerRead && words.Length == 3)
							{
								var newContour = data.Contour.NewContourRow();
								newContour.X = Convert.ToInt32(float.Parse(words[0], format) * 1000);
								newContour.Y = Convert.ToInt32(float.Parse(words[1], format) * 1000);
								newContour.Radius = (short)double.Parse(words[2], format);
								data.Contour.AddContourRow(newContour);
							}
						}
						break;

					case "parts":
						sr = files[0].OpenText();
						headerRead = false;
						while (!sr.EndOfStream)
						{
							string row = sr.ReadLine();
							if (row == null)
								break;
							row = row.Trim();
							if (row.Length == 0)
								continue;

							string[] words = GetWords(row);

							// The parts header has eight words, including the quoted Device and
							// Outline titles. Data rows must also split into exactly eight words,
							// so a row whose description contains spaces is not read.
							if (!headerRead && words.Length == 8 && words[0] == "Part" && words[1] == "X" && words[2] == "Y" && words[3] == "Rot" && words[4] == "Grid" && words[5] == "T/B" && words[6] == "'Device'," && words[7] == "'Outline'")
							{
								headerRead = true;
							}
							else if (headerRead && words.Length == 8)
							{
								var newPart = data.Parts.NewPartsRow();
								newPart.Name = words[0];
								// Rotation is parsed as a float and then rounded to short. Word 6
								// becomes the description.
								newPart.Rotation = Convert.ToInt16(float.Parse(words[3], format));
								newPart.OnTop = words[5] == topSideAbbr;
								newPart.Description = words[6];
								// Any exception from adding the row is swallowed, and the row is
								// skipped.
								try
								{
									data.Parts.AddPartsRow(newPart);
								}
								catch (Exception)
								{
								}
							}
						}
						break;

					case "nets":
						sr = files[0].OpenText();
						while (!sr.EndOfStream)
						{
							string row = sr.ReadLine();
							if (row == null)
								continue;
							row = row.Trim();
							if (row.Length == 0)
								continue;

							string[] words = GetWords(row);

							// Only lines starting with #<digits> define nets. The name joins word
							// 2 onward, separated by spaces. Example: "#12 x VCC 3V" gives id 12
							// and name "VCC 3V".
							var regex = new Regex("^#\\d+$");
							if (regex.IsMatch(words[0]))
							{
								string netName = string.Empty;
								for (int i = 3; i <= words.Length; i++)
								{
									netName += " " + words[i - 1];
								}
								// The # is removed before the id is parsed. Net ids come from the
								// file, not from the row count.
								data.Nets.AddNetsRow(Convert.ToInt32(words[0].TrimStart('#')), netName.TrimStart());
							}
						}
						break;

					case "pins":
						sr = files[0].OpenText();
						headerRead = false;
						int currentPartId = 0;
						bool currentPartOnTop = false;
						while (!sr.EndOfStream)
						{
							string row = sr.ReadLine();
							if (row == null)
								break;
							row = row.Trim();
							if (row.Length == 0)
								continue;

							string[] words = GetWords(row);

							// Pins are kept only after a Part row whose name matches a part from
							// parts.asc. An unknown name turns pin reading off until the next Part
							// row.
							if (words.Length == 3 && words[0] == "Part")
							{
								if (words[2] == topSideAbbr || words[2] == bottomSideAbbr)
								{
									var part = data.Parts.FindByName(words[1]);
									if (part != null)
									{
										currentPartId = part.Id;
										currentPartOnTop = words[2] == topSideAbbr;
										headerRead = true;
									}
									else
									{
										headerRead = false;
									}
									continue;
								}
							}
							if (headerRead)
							{
								// Column order and the firstPinSide rule are the same as in
								// GetDataFromHonhan.
								int bothSide = Convert.ToInt32(words[4]);
								if (firstPinSide == null)
									firstPinSide = (currentPartOnTop && bothSide == 1) ? bottomSideAbbr : topSideAbbr;

								var newPin = data.Pins.NewPinsRow();
								newPin.Num = words[0];
								newPin.PartId = currentPartId;
								newPin.Name = words[1];
								newPin.X = Convert.ToInt32(float.Parse(words[2], format) * 1000);
								newPin.Y = Convert.ToInt32(float.Parse(words[3], format) * 1000);
								newPin.OnTop = currentPartOnTop;
								newPin.BothSide = bothSide == 0;
								newPin.NetId = data.GetNetIdByName(words[5], true);
								data.Pins.AddPinsRow(newPin);
							}
						}
						break;

					case "nails":
						sr = files[0].OpenText();
						headerRead = false;
						while (!sr.EndOfStream)
						{
							string row = sr.ReadLine();
							if (row == null)
								break;
							row = row.Trim();
							if (row.Length == 0)
								continue;

							string[] words = GetWords(row);

							// Same header check and column layout as the nails section in
							// GetDataFromHonhan, but with eight words or more required only after
							// the header.
							if (!headerRead && words.Length == 11 && words[0] == "Nail" && words[1] == "X" && words[2] == "Y" && words[3] == "Type" && words[4] == "Grid" && words[5] == "T/B" && words[6] == "Net")
							{
								headerRead = true;
							}
							else if (headerRead && words.Length >= 8)
							{
								var newNail = data.Pins.NewPinsRow();
								newNail.IsNail = true;
								newNail.Name = words[0];
								newNail.X = Convert.ToInt32(float.Parse(words[1], format) * 1000);
								newNail.Y = Convert.ToInt32(float.Parse(words[2], format) * 1000);
								newNail.NetId = Convert.ToInt32(words[6].TrimStart('#'));
								newNail.OnTop = words[5] == topSideAbbr;
								data.Pins.AddPinsRow(newNail);
							}
						}
						break;
				}
				// sr is null when the found file's base name matched none of the cases.
				sr?.Close();
			}

			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = firstPinSide == topSideAbbr,
				InvertBottomSide = firstPinSide == bottomSideAbbr,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				InvertBottomDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				AutoDetectRotation = true
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads a plain text file whose parts table gives each part's first-pin offset, followed
		/// by a flat pins list that is split among the parts in order using those offsets. Pins of
		/// parts whose name starts with TP_ become nails, and those parts are removed after
		/// reading. Pin side codes are read relative to the first part's side, and a pin on the
		/// other side from its part is mirrored in Y across the board's extent.
		/// </summary>
		private BoardDataSet GetDataFromToptest()
		{
			var data = new BoardDataSet();
			var section = DataType.Unknown;

			var pinOffsets = new List<int>();
			var partsToRemove = new List<BoardDataSet.PartsRow>();
			// Decided on the first pin row: whether side code 2 means top.
			bool? code2IsTop = null;
			// Filled on the first pin that needs mirroring and reused for every later one.
			var boardDimensions = new Boardview.Dimensions();

			int currentPartIndex = 0;
			ushort currentPartPinIndex = 1;

			using var sr = new StreamReader(BoardviewFile.FullName);
			while (!sr.EndOfStream)
			{
				string row = sr.ReadLine();
				if (row == null)
					break;
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row);

				switch (words[0].ToLower())
				{
					case "brdout:": section = DataType.Contour; continue;
					case "nails:": section = DataType.Nails; continue;
					case "nets:": section = DataType.Nets; continue;
					case "parts:": section = DataType.Parts; continue;
					case "pins:": section = DataType.Pins; continue;
				}

				switch (section)
				{
					case DataType.Contour:
						if (words.Length != 2)
							continue;
						var newContour = data.Contour.NewContourRow();
						newContour.X = Convert.ToInt32(words[0]);
						newContour.Y = Convert.ToInt32(words[1]);
						data.Contour.AddContourRow(newContour);
						continue;

					case DataType.Nets:
						// A name already present gets an underscore appended, so a second GND is
						// stored as GND_. Only the bare name is checked.
						if (data.GetNetIdByName(words[1], false) != 0)
						{
							words[1] += "_"; //некоторые платы содержат дубликаты названий цепей с разным id
						}
						data.Nets.AddNetsRow(Convert.ToInt32(words[0]), words[1]);
						continue;

					case DataType.Parts:
						if (words.Length != 7)
							continue;

						if (data.GetPartIdByName(words[0]) != -1)
						{
							words[0] += "_"; //некоторые платы содержат дубликаты названий деталей
						}

						var newPart = data.Parts.NewPartsRow();
						newPart.Name = words[0];
						// Word 6 is 1 for top. Word 5 is the part's pin offset.
						newPart.OnTop = Convert.ToInt32(words[6]) == 1;
						pinOffsets.Add(Convert.ToInt32(words[5]));
						data.Parts.AddPartsRow(newPart);
						continue;

					case DataType.Pins:
						if (words.Length != 4)
							continue;

						// A part's pin count is the difference between consecutive pin offsets
						// from the parts table. Example: offsets 0, 4, 10 give 4 pins to the first
						// part and 6 to the second. The last part owns the pins that remain.
						int pinsCount;
						if (currentPartIndex + 1 < pinOffsets.Count)
							pinsCount = pinOffsets[currentPartIndex + 1] - pinOffsets[currentPartIndex];
						else
							pinsCount = int.MaxValue;

						// Moves to the next part once the running pin index passes this part's
						// count. With a count of 4, the fifth row of the run starts the next part
						// at pin 1.
						if (currentPartPinIndex > pinsCount)
						{
							currentPartIndex++;
							currentPartPinIndex = 1;
						}

						int partMask = Convert.ToInt32(words[3]);
						// If the first part is on top and the first pin's code is 2, code 2 means
						// top for the whole file. A bottom first part with code 1 gives the same
						// result.
						if (code2IsTop == null)
						{
							if (data.Parts[0].OnTop && partMask == 2 || !data.Parts[0].OnTop && partMask == 1)
								code2IsTop = true;
							else
								code2IsTop = false;
						}

						var newPin = data.Pins.NewPinsRow();
						newPin.X = Convert.ToInt32(words[0]);
						newPin.Y = Convert.ToInt32(words[1]);
						newPin.NetId = Convert.ToInt32(words[2]);
						// Code 0 marks both sides, and only the code chosen as top sets OnTop.
						newPin.OnTop = (code2IsTop == true && partMask == 2 || code2IsTop == false && partMask == 1);
						newPin.BothSide = (partMask == 0);
						newPin.Num = currentPartPinIndex.ToString();

						if (currentPartIndex < data.Parts.Count)
						{
							// Test-point parts: their pins become nails without a part id, and
							// each such part is queued for removal once.
							if (Regex.IsMatch(data.Parts[currentPartIndex].Name, "^TP_"))
							{
								if (!partsToRemove.Contains(data.Parts[currentPartIndex]))
								{
									partsToRemove.Add(data.Parts[currentPartIndex]);
								}
								newPin.IsNail = true;
							}
							else
							{
								newPin.PartId = data.Parts[currentPartIndex].Id;
							}

							if (newPin.OnTop != data.Parts[currentPartIndex].OnTop)
							{
								if (boardDimensions.IsEmpty())
								{
									boardDimensions = data.GetBoardviewDimensions(false);
								}
								// With MinY 100 and Height 1000, a pin at Y 300 moves to 900 and
								// takes its part's side.
								newPin.Y = boardDimensions.MinY * 2 + boardDimensions.Height - newPin.Y;
								newPin.OnTop = data.Parts[currentPartIndex].OnTop;
							}
						}
						currentPartPinIndex++;

						data.Pins.AddPinsRow(newPin);
						continue;

					case DataType.Nails:
						if (words.Length == 5)
						{
							var newNail = data.Pins.NewPinsRow();
							// Nail rows hold net id, X, Y, an unread column and the side (1 is
							// top).
							newNail.NetId = Convert.ToInt32(words[0]);
							newNail.X = Convert.ToInt32(words[1]);
							newNail.Y = Convert.ToInt32(words[2]);
							newNail.IsNail = true;
							newNail.OnTop = Convert.ToInt32(words[4]) == 1;
							data.Pins.AddPinsRow(newNail);
						}
						continue;
				}
			}
			sr.Close();

			// Parts are removed only after the loop, because pins find their part by position in
			// the parts table while reading.
			foreach (BoardDataSet.PartsRow part in partsToRemove)
			{
				data.Parts.RemovePartsRow(part);
			}

			// Inverts only the top side, in both directions. AutoDetectRotation is left at its
			// default.
			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Both
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads a binary .cst file whose tables are found by searching for tag strings, then an
		/// optional fixed-width .lst listing with the same base name for part descriptions. A
		/// table's count is a 16-bit value 8 bytes before its tag, and its records begin 4 bytes
		/// after the tag. Parts use 17-byte records and pads 16-byte records. Nets are the
		/// length-prefixed strings between the end of the part records and the CTp table.
		/// </summary>
		private BoardDataSet GetDataFromCastw()
		{
			var data = new BoardDataSet();

			// Joins folder and base name with a backslash so both sibling files are looked for
			// next to the chosen one.
			string filePath = BoardviewDir.FullName + @"\" + Path.GetFileNameWithoutExtension(BoardviewFile.Name);

			string cstFileName = filePath + ".cst";
			long CDev_Pos = FileSearchString(cstFileName, "CDev", true);

			long cDevTable = CDev_Pos - 8;
			long cDevData = CDev_Pos + 4;
			int cDevSize = 17;

			long CTp_Pos = FileSearchString(cstFileName, "CTp", true);
			long cTpTable = CTp_Pos - 8;

			long CPad_Pos = FileSearchString(cstFileName, "CPad", true);
			long cPadTable = CPad_Pos - 8;
			long cPadData = CPad_Pos + 4;
			int cPadSize = 16;

			using BinaryReader br = new BinaryReader(File.Open(cstFileName, FileMode.Open));
			br.BaseStream.Position = cDevTable;
			int partCount = br.ReadInt16();

			br.BaseStream.Position = cDevData;
			for (int i = 0; i < partCount; i++)
			{
				// Each record starts with a one-byte name length and the name. The side byte comes
				// four bytes later, with 0x01 meaning top. The position is then reset to the next
				// record's start, so a short name does not shift later records.
				int strlen = br.ReadByte();
				string partName = new string(br.ReadChars(strlen)).Trim();

				var part = data.Parts.NewPartsRow();
				part.Name = partName;
				data.Parts.AddPartsRow(part);

				br.BaseStream.Position += 4;
				part.OnTop = (br.ReadByte() == 0x01);

				br.BaseStream.Position = cDevData + (cDevSize * (i + 1));
			}

			while (br.BaseStream.Position < cTpTable)
			{
				int strlen = br.ReadByte();
				string netName = new string(br.ReadChars(strlen)).Trim();
				// Nets get ids 1, 2, 3 in file order.
				data.Nets.AddNetsRow(data.Nets.Count + 1, netName);
			}

			br.BaseStream.Position = cPadTable;
			int padCount = br.ReadInt16();

			br.BaseStream.Position = cPadData;
			for (int i = 0; i < padCount; i++)
			{
				var pin = data.Pins.NewPinsRow();

				// Each pad record holds part index (-1 for none), pin number, net index, X and Y
				// as 16-bit values. File indexes start at 0, so part 0 becomes PartId 1 and net 0
				// becomes NetId 1. Pads without a part are skipped.
				int partId = br.ReadInt16();
				if (partId != -1)
				{
					pin.PartId = partId + 1;
					pin.OnTop = data.Parts[partId].OnTop;
				}
				else
				{
					br.BaseStream.Position = cPadData + (cPadSize * (i + 1));
					continue;
				}

				pin.Num = br.ReadInt16().ToString();
				pin.NetId = br.ReadInt16() + 1;
				pin.X = br.ReadInt16();
				pin.Y = br.ReadInt16();

				data.Pins.AddPinsRow(pin);

				br.BaseStream.Position = cPadData + (cPadSize * (i + 1));
			}
			br.Close();

			string lstFileName = filePath + ".lst";
			if (File.Exists(lstFileName))
			{
				// Fixed-width column table for the .lst listing. The name is taken from columns 0
				// to 6 and the description from columns 15 to 40; shorter rows are padded to 41.
				int[] cut = { 0, 7, 15, 41, 45, 57, 69, 75, 87, 91, 123, 144 };
				using var sr = new StreamReader(lstFileName);
				while (!sr.EndOfStream)
				{
					string row = sr.ReadLine();
					if (row == null)
						break;
					// Blank lines and lines starting with $ are skipped. Only listing rows whose
					// name matches an existing part change anything.
					if (row.Trim().Length == 0 || row.Substring(0, 1) == "$")
						continue;
					row = row.PadRight(cut[3]);
					string partName = row.Substring(cut[0], cut[1]).Trim();
					var part = data.Parts.FindByName(partName);
					if (part != null)
					{
						part.Description = row.Substring(cut[2], cut[3] - cut[2]).Trim();
					}
				}
				sr.Close();
			}

			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal,
				AutoDetectRotation = true
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads a text file with one keyword per line. net lines add nets numbered in order, comp
		/// lines add parts, c_prop lines set the description of the latest part looked up, and
		/// c_pin lines add pins to the part named before the dash. Lines starting with # are
		/// skipped.
		/// </summary>
		private BoardDataSet GetDataFromCAD()
		{
			var data = new BoardDataSet();
			var format = CultureInfo.InvariantCulture.NumberFormat;

			var currentPart = data.Parts.NewPartsRow();
			var currentPin = data.Pins.NewPinsRow();

			var partName = string.Empty;

			using var sr = new StreamReader(BoardviewFile.FullName);
			while (!sr.EndOfStream)
			{
				string row = sr.ReadLine();
				if (row == null)
					break;
				row = row.Trim();
				if (row.Length == 0 || row.Substring(0, 1) == "#")
					continue;

				string[] words = GetWords(row);
				switch (words[0].ToLower())
				{
					case "net":
						if (words.Length == 2)
						{
							// A leading slash is removed from net names, in line with the
							// TrimStart('/') applied to the net column of c_pin lines.
							if ((new Regex("^/")).IsMatch(words[1]))
							{
								words[1] = words[1].Substring(1);
							}
							data.Nets.AddNetsRow(data.Nets.Count + 1, words[1]);
						}
						break;

					case "geom":
						partName = words[1];
						break;

					case "comp":
						if (words.Length == 9)
						{
							// A part not found by name comes back detached; only such a row gets
							// its fields filled from this line and is added.
							currentPart = data.GetPartByName(words[1]);
							if (currentPart.RowState == DataRowState.Detached)
							{
								currentPart.Name = words[1].Trim();
								// Word 7 is 1 for top, and word 8 is the rotation.
								currentPart.OnTop = Convert.ToInt32(words[7]) == 1;
								currentPart.Rotation = Convert.ToInt16(words[8]);
								data.Parts.AddPartsRow(currentPart);
							}
						}
						break;

					case "c_prop":
						// The row is split again at each whitespace followed by an opening
						// parenthesis. A DESC property, in any case, gives the text after its
						// comma, so (DESC,"10uF") yields 10uF.
						words = GetWords(row, "\\s\\(");
						foreach (string word in words)
						{
							string property = word.Trim('(', ')', ' ');
							if (property.ToLower().StartsWith("desc,"))
							{
								currentPart.Description = property.Substring(5).Trim('"', ')');
							}
						}
						break;

					case "c_pin":
						// U1-3 gives part U1 with pin number 3, and U1-A gives pin name A. A name
						// without a dash sets neither number nor name.
						string[] pinNames = GetWords(words[1], "-");
						currentPart = data.GetPartByName(pinNames[0]);
						if (currentPart.RowState != DataRowState.Detached)
						{
							currentPin = data.Pins.NewPinsRow();
							currentPin.PartId = currentPart.Id;
							if (pinNames.Length == 2)
							{
								if (this.IsNumeric(pinNames[1]))
								{
									currentPin.Num = pinNames[1];
								}
								else
								{
									currentPin.Name = pinNames[1];
								}
							}
							// Words 2 and 3 are X and Y scaled by 1000, word 5 is 1 for top, and
							// word 8 is the net name.
							currentPin.X = Convert.ToInt32(float.Parse(words[2], format) * 1000);
							currentPin.Y = Convert.ToInt32(float.Parse(words[3], format) * 1000);
							currentPin.NetId = data.GetNetIdByName(words[8].TrimStart('/'), true);
							currentPin.OnTop = Convert.ToInt32(words[5]) == 1;
							data.Pins.AddPinsRow(currentPin);
						}
						break;
				}
			}
			sr.Close();

			// Inverts the top side vertically and turns automatic rotation detection off.
			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Vertical,
				AutoDetectRotation = false
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads a text file divided into $ sections. Shapes define pin offsets, components place a
		/// shape at a position with a layer and rotation, and signals attach existing pins to nets.
		/// Shapes must come before the components that use them, and components before the signals.
		/// Within a component, place, layer and rotation must precede its shape line, because each
		/// step reads what the earlier ones built.
		/// </summary>
		private BoardDataSet GetDataFromCAD_MSI()
		{
			var data = new BoardDataSet();
			var format = CultureInfo.InvariantCulture.NumberFormat;
			var section = DataType.Unknown;

			string currentShape = string.Empty;
			string currentPartName = string.Empty;

			int currentPartPlaceX = 0;
			int currentPartPlaceY = 0;
			int currentNetId = 0;

			// Each shape's list holds flat triples of pin name, X and Y.
			var shapes = new Dictionary<string, ArrayList>(); //PinName,x,y list

			using var sr = new StreamReader(BoardviewFile.FullName);
			while (!sr.EndOfStream)
			{
				string row = sr.ReadLine();
				if (row == null)
					break;
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row);
				// A lone word starting with $ switches the section. Unknown $ words switch to
				// Unknown, whose rows are ignored, as are board rows.
				if (words.Length == 1 && (words[0].Substring(0, 1) == "$"))
				{
					switch (words[0].ToLower())
					{
						case "$board": section = DataType.Contour; continue;
						case "$shapes": section = DataType.Shapes; continue;
						case "$components": section = DataType.Parts; continue;
						case "$signals": section = DataType.Nets; continue;
						default: section = DataType.Unknown; continue;
					}
				}

				switch (section)
				{
					case DataType.Contour:
						continue;

					case DataType.Shapes:
						if (words[0].ToLower() == "shape")
						{
							currentShape = words[1];
							shapes.Add(currentShape, new ArrayList());
						}
						else if (words[0].ToLower() == "pin")
						{
							if (words.Length != 8)
								continue;
							// Shape pin rows need eight words. Word 1 is the pin name, and words 3
							// and 4 are the offsets, rounded to int.
							shapes[currentShape].Add(words[1]);
							shapes[currentShape].Add(Convert.ToInt32(float.Parse(words[3], format)));
							shapes[currentShape].Add(Convert.ToInt32(float.Parse(words[4], format)));
						}
						continue;

					case DataType.Parts:
						// A new row is created for every line in this section but added only for a
						// component line. For all other lines it is replaced by the part found
						// under the latest component name.
						var currentPart = data.Parts.NewPartsRow();
						if (words[0].ToLower() == "component")
						{
							currentPartName = words[1];
							currentPart.Name = currentPartName;
							data.Parts.AddPartsRow(currentPart);
							continue;
						}

						currentPart = data.Parts.FindByName(currentPartName);

						switch (words[0].ToLower())
						{
							case "place":
								currentPartPlaceX = Convert.ToInt32(float.Parse(words[1], format));
								currentPartPlaceY = Convert.ToInt32(float.Parse(words[2], format));
								break;
							case "layer":
								currentPart.OnTop = (words[1].ToLower() == "top");
								break;
							case "rotation":
								currentPart.Rotation = (short)Convert.ToUInt16(float.Parse(words[1], format));
								break;
							case "shape":
								var shape = shapes[words[1]];
								// Offsets are rotated by the part's rotation in degrees,
								// truncated, and moved to the place point. An offset of (10, 0) at
								// 90 degrees with place (100, 200) gives (100, 210).
								double rad = currentPart.Rotation * Math.PI / 180.0;
								float sin = (float)Math.Sin(rad);
								float cos = (float)Math.Cos(rad);
								for (int i = 0; i < shape.Count; i += 3)
								{
									var pin = data.Pins.NewPinsRow();
									pin.PartId = currentPart.Id;
									pin.Name = (string)shape[i];
									double xR = Convert.ToInt32(shape[i + 1]) * cos - Convert.ToInt32(shape[i + 2]) * sin;
									double yR = Convert.ToInt32(shape[i + 1]) * sin + Convert.ToInt32(shape[i + 2]) * cos;
									pin.X = (int)xR + currentPartPlaceX;
									pin.Y = (int)yR + currentPartPlaceY;
									pin.OnTop = currentPart.OnTop;
									// Net id stays 0 until a node line in the signals section
									// assigns one.
									pin.NetId = 0;
									data.Pins.AddPinsRow(pin);
								}
								break;
							case "device":
								currentPart.Description = words[1].Replace("_", " ");
								break;
						}
						continue;

					case DataType.Nets:
						switch (words[0].ToLower())
						{
							case "signal":
								// Signals are numbered 1, 2, 3 in file order. The node lines that
								// follow, each giving a part name and a pin name, take the current
								// id.
								currentNetId = data.Nets.Count + 1;
								data.Nets.AddNetsRow(currentNetId, words[1]);
								break;
							case "node":
								var pin = data.GetPinsByPartNamePinName(words[1], words[2]);
								pin.NetId = currentNetId;
								break;
						}
						continue;
				}
			}
			sr.Close();

			// Inverts both sides without setting a direction.
			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertBottomSide = true
			};
			data.Normalize(normalizeRules);
			return data;
		}

		/// <summary>
		/// Reads only net names from a binary file. A length value at a fixed offset bounds a list
		/// of records, each holding a 32-bit value and a zero-terminated name padded to a 4-byte
		/// boundary. No parts or pins are added and Normalize is not called.
		/// </summary>
		private BoardDataSet GetDataFromAllegro()
		{
			var data = new BoardDataSet();
			using var br = new BinaryReader(File.OpenRead(BoardviewFile.FullName));

			br.BaseStream.Position = 408;
			int netListEnd = br.ReadInt32() + 16;

			netListEnd = netListEnd + 4592;
			br.BaseStream.Position = 4592;
			int sectionType = br.ReadInt32();
			// The net list is read only when the section value at the fixed offset matches;
			// otherwise the set is returned empty.
			if (sectionType == 3500)
			{
				br.BaseStream.Position += 12;
				while (br.BaseStream.Position < netListEnd)
				{
					int netTypeMask = br.ReadInt32();
					string netName = string.Empty;
					while (br.PeekChar() != 0x00)
					{
						netName += (char)br.ReadByte();
					}
					data.Nets.AddNetsRow(data.Nets.Count + 1, netName);
					// The terminating zero is still unread here. A zero at position 21 moves the
					// position to 24, and a zero at 24 moves it to 28.
					br.BaseStream.Position += 4 - br.BaseStream.Position % 4;
				}
			}

			br.Close();
			return data;
		}

		/// <summary>
		/// Decrypts the whole file with DecodeFZ and splits the result into two zlib-compressed
		/// blocks using a length stored in its last four bytes. The first block is a !-separated
		/// text table with parts and pins sections. The second is a tab-separated list that gives
		/// descriptions to parts named in its fourth column.
		/// </summary>
		private BoardDataSet GetDataFromFZ()
		{
			var data = new BoardDataSet();
			var fzMs = DecodeFZ();
			byte[] cutHeader;
			byte[] fzData;
			using (var br = new BinaryReader(fzMs))
			{
				br.BaseStream.Position = br.BaseStream.Length - 4;
				int tailLength = br.ReadInt32();
				// For a 1000-byte stream with a tail length of 300, the first block is bytes 4 to
				// 699 (696 bytes) and the second is the 292 bytes starting at 704.
				int cutHeaderLength = (int)br.BaseStream.Length - tailLength;
				br.BaseStream.Position = 4;
				cutHeader = br.ReadBytes(cutHeaderLength - 4);
				br.BaseStream.Position = cutHeaderLength + 4;
				fzData = br.ReadBytes(tailLength - 8);
			}
			fzMs.Close();

			string headerText = Zlib.UncompressString(cutHeader);
			cutHeader = null;
			var headerReader = new StringReader(headerText);

			var section = DataType.Unknown;
			var format = CultureInfo.InvariantCulture.NumberFormat;

			while (true)
			{
				string row = headerReader.ReadLine();
				if (row == null)
					break;
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row, "!");
				// Rows starting with A are column headings. Their words choose the section, and
				// all other rows are read by column position.
				if (words[0] == "A")
				{
					if (words[1] == "REFDES" && words[2] == "COMP_INSERTION_CODE" && words[3] == "SYM_NAME" && words[4] == "SYM_MIRROR" && words[5] == "SYM_ROTATE")
						section = DataType.Parts;
					if (words[1] == "NET_NAME" && words[2] == "REFDES" && words[3] == "PIN_NUMBER" && words[4] == "PIN_NAME" && words[5] == "PIN_X" && words[6] == "PIN_Y" && words[7] == "TEST_POINT" && words[8] == "RADIUS")
						section = DataType.Pins;
				}
				else
				{
					switch (section)
					{
						case DataType.Parts:
							var part = data.Parts.NewPartsRow();
							part.Name = words[1];
							// SYM_MIRROR NO means top. An empty rotation column leaves Rotation
							// unset.
							part.OnTop = words[4] == "NO";
							if (words[5].Length > 0)
								part.Rotation = (short)Convert.ToUInt16(words[5]);
							data.Parts.AddPartsRow(part);
							break;

						case DataType.Pins:
							// Each pin's part must already have come from the parts section.
							// Coordinates are rounded but not scaled, and the pin takes its part's
							// side.
							part = data.GetPartByName(words[2]);
							var pin = data.Pins.NewPinsRow();
							pin.Num = words[3];
							pin.PartId = part.Id;
							pin.Name = words[4];
							pin.X = Convert.ToInt32(float.Parse(words[5], format));
							pin.Y = Convert.ToInt32(float.Parse(words[6], format));
							pin.OnTop = part.OnTop;

							// An empty net column gives net id 0. A non-empty TEST_POINT column
							// marks the pin as a nail.
							if (words[1].Length == 0)
								pin.NetId = 0;
							else
								pin.NetId = data.GetNetIdByName(words[1], true);

							pin.Radius = Convert.ToUInt16(float.Parse(words[8], format));
							pin.IsNail = (words[7].Length > 0);
							data.Pins.AddPinsRow(pin);
							break;
					}
				}
			}

			string descriptionsText = Zlib.UncompressString(fzData);
			fzData = null;
			var descriptionsReader = new StringReader(descriptionsText);

			while (true)
			{
				string row = descriptionsReader.ReadLine();
				if (row == null)
					break;
				row = row.Trim();
				if (row.Length == 0)
					continue;

				string[] words = GetWords(row, "\\t");
				if (words.Length < 4) //package description is missing
					continue;
				if (words[3].Length == 0)
					continue;

				// Word 1 is the description, and word 3 lists reference names separated by
				// whitespace. Each name that matches a known part gets that description.
				string[] parts = GetWords(words[3], "\\s+");
				foreach (string refdes in parts)
				{
					var part = data.Parts.FindByName(refdes);
					if (part != null)
						part.Description = words[1];
				}
			}

			var normalizeRules = new BoardDataSet.NormalizeRules
			{
				InvertTopSide = true,
				InvertTopDirect = BoardDataSet.NormalizeRules.Direct.Horizontal
			};
			data.Normalize(normalizeRules);
			return data;
		}

		private BoardDataSet GetDataFromF2B()
		{
			var data = new BoardDataSet();
			return data;
		}

		/// <summary>
		/// True for text that parses as a 32-bit integer in the current culture, such as 3 but not
		/// A or 3.5.
		/// </summary>
		private bool IsNumeric(string str)
		{
			return Int32.TryParse(str, out _);
		}

		/// <summary>
		/// Splits with a regular expression, on runs of whitespace by default. Regex.Split keeps
		/// empty entries and always returns at least one element, so callers trim rows first to
		/// make the first word non-empty.
		/// </summary>
		private string[] GetWords(string str, string delimiter = "\\s+")
		{
			return Regex.Split(str, delimiter);
		}

		/// <summary>
		/// Returns the byte offset of the first occurrence of the pattern, or -1 when the end of
		/// the file is reached without one. It reads one byte at a time. With pattern AAB in AAAB,
		/// the third A breaks the first partial match, the stream steps back, and the hit is found
		/// at offset 1.
		/// </summary>
		private long FileSearchData(string filePath, byte[] data)
		{
			FileStream fs = File.OpenRead(filePath);
			bool headerFound = false;
			int matchCount = 0;
			if (fs.CanSeek)
			{
				fs.Seek(0, SeekOrigin.Begin);
				int read = 0;
				while (read != -1)
				{
					read = fs.ReadByte();
					if (headerFound)
					{
						if (data[matchCount] == read)
						{
							if (data.Length - 1 == matchCount)
							{
								long headerPos = fs.Position - data.Length;
								fs.Dispose();
								return headerPos;
							}
							else
							{
								matchCount++;
							}
						}
						else
						{
							// The search goes on from the byte after the failed match's start,
							// so a match that starts inside it is still found.
							fs.Position -= matchCount;
							headerFound = false;
							matchCount = 0;
						}
					}
					else if (data[matchCount] == read)
					{
						headerFound = true;
						matchCount++;
					}
				}
			}
			fs.Dispose();
			return -1;
		}

		/// <summary>
		/// Encodes the text as ASCII, so any character outside ASCII becomes a '?' byte, and
		/// returns the offset from FileSearchData or -1.
		/// </summary>
		private long FileSearchString(string filePath, string str, bool caseSensitive = false)
		{
			var data = Encoding.ASCII.GetBytes(str);

			return FileSearchData(filePath, data);
		}

		/// <summary>
		/// Rotates each byte left by two bits and inverts it, so the top two bits move to the
		/// bottom. 0x41 rotates to 0x05 and inverts to 0xFA. ISO-8859-1 turns each char into one
		/// input byte, and the result is read back with Encoding.Default.
		/// </summary>
		private string DecodeTestLink(string str)
		{
			var bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(str);
			for (int i = 0; i < bytes.Length; i++)
			{
				var b = bytes[i];

				byte d1 = (byte)((b & 0b11000000) >> 6);
				byte d2 = (byte)(b << 2);
				bytes[i] = (byte)~(d1 | d2);
			}
			return Encoding.Default.GetString(bytes);
		}

		private string DecodeHonhan(string str, int lineNum)
		{
			int shift1 = 127;
			int shift2 = 32;

			var bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(str);
			int shift = lineNum % shift1;

			for (int i = 0; i < bytes.Length; i++)
			{
				var b = bytes[i];
				var sb = (sbyte)b;

				b = (byte)(shift1 - b);
				if (sb <= shift1)
				{
					b = (byte)(b + shift + shift2);
				}
				else
				{
					b = (byte)(b + shift2 - shift);
				}
				bytes[i] = b;
			}
			return Encoding.Default.GetString(bytes);
		}

		/// <summary>
		/// Static, so every FileParser shares this 44-entry table. DecodeFZ reads entries 0 to 42.
		/// </summary>
		static UInt32[] k = new UInt32[44];

		/// <summary>
		/// Decrypts the file into a memory stream one byte at a time. Four 32-bit state words go
		/// through 20 mixing rounds with the k table, the low byte of the result is XORed with the
		/// input byte, and the latest 16 input bytes are then reloaded as the state. Each output
		/// byte therefore depends on the 16 file bytes before it. The returned stream is left at
		/// its end, and GetDataFromFZ sets positions explicitly.
		/// </summary>
		private MemoryStream DecodeFZ()
		{
			var output = new MemoryStream();
			using (var br = new BinaryReader(File.OpenRead(BoardviewFile.FullName)))
			{
				byte[] data = new byte[16];

				int ptr = 0;
				int len = (int)br.BaseStream.Length;

				UInt32 v0 = 0;
				UInt32 v1 = 0;
				UInt32 v2 = 0;
				UInt32 v3 = 0;

				while (ptr < len)
				{
					byte b = br.ReadByte();
					UInt32 n0 = 0;
					v0 = v0 + k[0];
					v1 = v1 + k[1];

					for (UInt32 i = 1; i < 21; i++)
					{
						UInt32 n1 = v0 * (v0 * 2 + 1);
						UInt32 n2 = (n1 << 5) | (n1 >> 27);
						UInt32 n3 = v1 * (v1 * 2 + 1);
						UInt32 n4 = (n3 << 5) | (n3 >> 27);
						UInt32 x = v3 ^ n2;
						byte shift = (byte)(n4 & 0xFF);
						// C# uses only the low five bits of a uint shift count, so counts above 31
						// act modulo 32 and this stays a rotation. A count of 40 rotates by 8, and
						// a count of 0 leaves x unchanged.
						x = (x << shift) | (x >> (32 - shift));
						v3 = x + k[i * 2];
						x = v2 ^ n4;
						shift = (byte)(n2 & 0xFF);
						x = (x << shift) | (x >> (32 - shift));
						v2 = x + k[i * 2 + 1];
						// The four words trade places before the next round.
						n0 = v3;
						v3 = v0;
						v0 = v2;
						v2 = v1;
						v1 = n0;
					}
					v3 = v3 + k[42];
					output.WriteByte((byte)(b ^ (byte)(v3 & 0xFF)));

					// Shifts the 16-byte window left and appends the encrypted byte, so the window
					// holds the latest input bytes with the oldest first.
					for (UInt32 i = 0; i < 15; i++)
					{
						data[i] = data[i + 1];
					}
					data[15] = b;

					v3 = BitConverter.ToUInt32(data, 0);
					v0 = BitConverter.ToUInt32(data, 4);
					v2 = BitConverter.ToUInt32(data, 8);
					v1 = BitConverter.ToUInt32(data, 12);

					ptr++;
				}
			}
			return output;
		}
	}
}
