/*
 * Turns a web page whose Grid.class entry names a DATAFILE into HTML. GetHtml fetches the page,
 * GetDataFile extracts the file name, and the binary file from the same folder is decoded by
 * ParseBinFile. The decoder moves a byte cursor through the file with the Read and Skip helpers,
 * paints the grid and clue numbers into a bitmap sized to the display, and builds a table of clue
 * headings and clues. The bitmap is saved as grid.gif in the temp folder and linked by a file URL,
 * so CleanUp belongs after the HTML is used. The cellSize and gridFile fields are shared state,
 * set on each GetHtml call.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;

namespace web2book {
	[Serializable]
	public class XWordSource : WebContentSource {
		public override string ElementName {
			get { return "XWord"; }
		}

		public override bool Match(ContentSource cs) {
			return cs is XWordSource && base.Match(cs);
		}

		/// <summary>
		/// Pixel size of one grid cell. ParseBinFile sets it before painting, and PaintGrid and
		/// PaintClueNumber read it.
		/// </summary>
		int cellSize;
		const int MaxCellSize = 30;

		public XWordSource () : this(String.Empty, String.Empty, false, String.Empty) {
		}

		public XWordSource (string name, string comment, bool enabled, string url) : 
			base(name, comment, enabled, url) {
		}

		/// <summary>
		/// Finds the first "Grid.class", then the next "DATAFILE", then the next "VALUE=", and
		/// returns the quoted text after it, so VALUE='today.bin' gives today.bin. Returns null
		/// when any marker is missing, the value is unquoted or there is no closing quote.
		/// </summary>
		string GetDataFile (string rsp) {
			const string qualifier = "Grid.class";
			if (rsp != null && rsp.Length > 0) {
				int pos = rsp.IndexOf(qualifier);
				if (pos > 0) {
					pos = rsp.IndexOf("DATAFILE", pos);
					if (pos > 0) {
						pos = rsp.IndexOf("VALUE=", pos);
						if (pos > 0) {
							pos += 6;
							char delim = rsp[pos];
							if (delim == '"' || delim == '\'') {
								pos++;
								int endPos = rsp.IndexOf(delim, pos);
								if (endPos > 0) {
									return rsp.Substring(pos, endPos-pos);
								}
							}
						}
					}
				}
			}
			return null;
		}


		string gridFile;

		public override string GetHtml(ISource mySourceGroup, int displayWidth, int displayHeight, int displayDepth, System.Text.StringBuilder log) {
			gridFile = Path.Combine(Path.GetTempPath(), "grid.gif");
			string errMsg = null;
			string rsp = Utils.ReadWebPage(url, ref errMsg);
			if (errMsg == null && rsp != null && rsp.Length > 0) {
				string dataFile = GetDataFile(rsp);
				if (dataFile != null) {
					// The data file is resolved against the page's folder: a Url ending
					// .../p/index.html with data file x.bin gives .../p/x.bin.
					string binUrl = Url.Substring(0, Url.LastIndexOf('/')) + "/" + dataFile;
					byte[] binData = Utils.GetBinaryFileFromWeb(binUrl, ref errMsg);
					if (errMsg == null && binData != null) {
						// Truncated or malformed data shows up as out-of-range indexing, an
						// ArgumentException from Encoding or Bitmap, or an overflow in ParseInt.
						// Each of these makes the source yield null instead of failing.
						try {
							// Two table columns, so clue headings sit side by side.
							return ParseBinFile(binData, displayWidth, displayHeight, 2);
						}
						catch (IndexOutOfRangeException) {
							return null;
						}
						catch (ArgumentException) {
							return null;
						}
						catch (OverflowException) {
							return null;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the grid image written by ParseBinFile. The HTML from GetHtml refers to that
		/// file, so call this only when the HTML is no longer needed.
		/// </summary>
		public override void CleanUp () {
			if (File.Exists(gridFile)) {
				File.Delete(gridFile);
			}
		}

		/// <summary>
		/// Reads a one-byte length, then that many ASCII bytes, and leaves pos just past them;
		/// lengths run from 0 to 255.
		/// </summary>
		string ReadShortString (byte[] data, ref int pos) {
			byte len = data[pos++];
			int dataPos = pos;
			pos += len;
			return Encoding.ASCII.GetString(data, dataPos, len);
		}

		/// <summary>
		/// The length is two bytes, high byte first: bytes 0x01 0x02 mean 258 characters follow.
		/// </summary>
		string ReadLongString (byte[] data, ref int pos) {
			int len = data[pos]*256+data[pos+1];
			int dataPos = pos+2;
			pos += 2+len;
			return Encoding.ASCII.GetString(data, dataPos, len);
		}

		/// <summary>
		/// Big-endian 32-bit read: bytes 00 00 01 00 give 256, and values with the top bit set come
		/// out negative.
		/// </summary>
		int ReadInt (byte[] data, ref int pos) {
			int val = (int)(((uint)data[pos] << 24) + ((uint)data[pos+1] << 16) + 
				((uint)data[pos+2] << 8) + data[pos+3]);
			pos += 4;
			return val;
		}

		/// <summary>
		/// Same layout as ReadLongString, but it only returns the offset just after the string.
		/// </summary>
		int SkipLongString (byte[] data, int pos) {
			return pos + data[pos]*256+data[pos+1]+2;
		}

		/// <summary>
		/// The black fill, one pixel larger than the white one, leaves a closing border on the
		/// right and bottom. grid is row-major, so index 17 with 15 columns is row 1, column 2, and
		/// '#' cells are filled black.
		/// </summary>
		void PaintGrid (Bitmap bmp, string grid, int rows, int cols) {
			Graphics g = Graphics.FromImage(bmp);
			g.FillRectangle(Brushes.Black, 0, 0, cols*cellSize+1, rows*cellSize+1);
			g.FillRectangle(Brushes.White, 0, 0, cols*cellSize, rows*cellSize);
			for (int r = 0; r < rows; r++) {
				g.DrawLine(Pens.Black, 0, r*cellSize, cols*cellSize, r*cellSize);
			}
			for (int c = 0; c < cols; c++) {
				g.DrawLine(Pens.Black, c*cellSize, 0, c*cellSize, rows*cellSize);
			}
			for (int pos = 0; pos < grid.Length; pos++) {
				int r = pos / cols;
				int c = pos % cols;
				if (grid[pos] == '#') {
					g.FillRectangle(Brushes.Black, c*cellSize, r*cellSize, cellSize, cellSize);
				}
			}
			g.Dispose();
		}

		/// <summary>
		/// r and c are zero-based; the number is drawn one pixel inside the cell's top-left corner.
		/// </summary>
		void PaintClueNumber (Bitmap bmp, int r, int c, int num) {
			Graphics g = Graphics.FromImage(bmp);
			Font f = new Font (FontFamily.GenericSansSerif, 7, FontStyle.Regular);
			g.DrawString(num.ToString(), f, Brushes.Black, c*cellSize+1, r*cellSize+1);
			f.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Takes only the leading digits: "12a" gives 12, while "a1" or an empty string gives 0. A
		/// digit run too large for Int32 throws OverflowException, which GetHtml catches.
		/// </summary>
		int ParseInt (string s) {
			if (s == null || s.Length == 0 || !Char.IsDigit(s[0])) {
				return 0;
			}
			int i = 0;
			while (i < s.Length && Char.IsDigit(s[i])) {
				i++;
			}
			return Int32.Parse(s.Substring(0, i));
		}

		/// <summary>
		/// Decoding is strictly sequential: each skip depends on flag bytes read earlier, so
		/// reordering any step misaligns every later read. numCols sets the table layout.
		/// </summary>
		string ParseBinFile (byte[] data, int displayWidth, int displayHeight, int numCols) {
			StringBuilder sb = new StringBuilder();
			sb.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"5\"><tr><td align=\"center\" colspan=");
			sb.Append(numCols.ToString());
			sb.Append("><IMG SRC=\"file://");
			sb.Append(gridFile.Replace('\\', '/'));
			sb.Append("\"></td></tr>\r\n");
			int pos = 0;
			// Each set bit among the low seven bits of this byte means one short string to skip.
			byte JumblePresent = data[pos++];
			byte flags1 = data[pos++];
			if ((flags1 & 0x10) != 0) {
				pos += 2;
			}
			if (JumblePresent != 0) {
				for (int i = 0; i < 7; i++) {
					if ((JumblePresent & (1 << i)) != 0) {
						pos += data[pos]+1;
					}
				}
			}
			pos = SkipLongString(data, pos);	// description
			byte flagsver = data[pos++];
			if ((flagsver & 0x40) != 0) {
				flagsver = data[pos++];
			}
			else {
				flagsver = 0;
			}
			bool hasNumbers = (flagsver & 0x01) != 0;
			bool hasGrid = (flagsver & 0x04) != 0;
			int width = data[pos++];
			int height = data[pos++];
			// A zero width or height would give an empty grid and bitmap, so decoding stops with
			// null.
			if (height <= 0 || width <= 0) {
				return null;
			}
			byte solFlags = data[pos++];
			if ((solFlags & 0x08) != 0) {
				pos += 4;
			}
			pos++;	// revealed/loaded
			byte gameFlags = data[pos++];
			if ((gameFlags & 0x03) != 0) {
				pos += data[pos]+1;
			}
			pos += 12;	// skip timer/elapsed etc
			if (hasGrid) {
				pos += 4;	// scrambled checksum
			}
			pos += 8;	// mystery
			// The grid layout is width*height characters, stored row by row.
			string grid = Encoding.ASCII.GetString(data, pos, width*height);
			pos += width*height;
			cellSize = MaxCellSize;
			// Cells shrink to fit with a one-cell margin: a 300x400 display and a 15x15 grid give
			// min(300/16, 400/16) = 18 pixels, under the cap of 30. A non-positive display size
			// keeps 30.
			if (displayWidth > 0 && displayHeight > 0) {
				cellSize = Math.Min(MaxCellSize, Math.Min(displayWidth/(width+1), displayHeight/(height+1)));
			}
			Bitmap bmp = new Bitmap(width*cellSize+1,height*cellSize+1);
			PaintGrid(bmp, grid, height, width);
			if ((solFlags & 0x03) == 0) {
				pos += data[pos]+1;
			}
			// gridGuess marks a second width*height block. For each cell whose byte there has bit
			// 0x40 set, a short string follows at pos in row-major order and is written to the
			// console.
			int gridGuess = pos;
			pos += width*height;
			// Counts cells that are neither ' ' nor '#'; that many bytes are read after the timer
			// byte.
			int cluesNeeded = 0;
			for (int r = 0; r < height; r++) {
				for (int c = 0; c < width; c++) {
					switch (grid[r*width+c]) {
						case ' ':	// blank
							break;
						case '#':	// black
							break;
						default:
							cluesNeeded++;
							break;
					}
					if ((data[gridGuess+r*width+c] & 0x40) != 0) {
						Console.WriteLine("{0},{1} - {2}", c, r, ReadShortString(data, ref pos));
					}
				}
			}
			pos++;	// timer represented
			string clues = Encoding.ASCII.GetString(data, pos, cluesNeeded);
			pos += cluesNeeded;
			if ((flags1 & 0x20) != 0) {
				for (int c = 0; c < width; c++) {
					pos += data[pos] + 1;
				}
				for (int r = 0; r < height; r++) {
					pos += data[pos]+1;
				}
			}

			// With zero headings the table holds only the image row.
			int numClueHeadings = data[pos++];
			if (numClueHeadings != 0) {
				pos += 4;	// revealed and checks are not used
				pos++;	// grid orientation
				pos++;	// clue orientation
				pos++;	// clue numbers
				pos += 4;	// gridnum width
				pos += 4;	// gridnum height
				sb.Append("<tr>");
				for (int heading = 0; heading < numClueHeadings; heading++) {
					string clueHeading = ReadShortString(data, ref pos);
					sb.Append("<td align=\"left\" valign=\"top\" width=\"");
					// Each heading cell gets an equal share of the width, 50% for two columns.
					sb.Append((100/numCols).ToString());
					sb.Append("%\"><B>");
					sb.Append(System.Net.WebUtility.HtmlEncode(clueHeading));
					sb.Append("</B><P>");
					Console.WriteLine(clueHeading);
					int numClues = ReadInt(data, ref pos);
					for (int clue = 0; clue < numClues; clue++) {
						byte clueX = data[pos++];
						byte clueY = data[pos++];
						// The high bits of the coordinates are flags. When the X flag is set,
						// entries of a nonzero byte plus one more byte follow, ending at a zero
						// byte, and are skipped.
						if ((clueY & 128) != 0) {
							clueY = (byte)(clueY & 127);
						}
						if ((clueX & 128) != 0) {
							clueX = (byte)(clueX & 127);
							while (data[pos++] != 0) {
								pos++;	// skip 2
							}
						}
						string clueNum = ReadShortString(data, ref pos);
						if (hasNumbers) {
							pos = SkipLongString(data, pos);
						}
						string theClue = ReadLongString(data, ref pos);
						Console.WriteLine("{0} {1}", clueNum, theClue);
						int num = ParseInt(clueNum);
						// Clue coordinates are one-based, hence the minus one before painting.
						PaintClueNumber(bmp, clueY-1, clueX-1, num);
						sb.Append("<B>");
						sb.Append(System.Net.WebUtility.HtmlEncode(clueNum));
						sb.Append("&nbsp;</B>");
						sb.Append(System.Net.WebUtility.HtmlEncode(theClue));
						sb.Append("<BR>");
					}
					sb.Append("</td>");
					// With one column, each heading starts a new row instead.
					if (numCols == 1 && heading < numClueHeadings-1) {
						sb.Append("</tr><tr>");
					}
				}
				sb.Append("</tr>");
			}
			sb.Append("</table>\r\n");
			// The image is written only after all clue numbers are painted, so an earlier failure
			// leaves no new file.
			bmp.Save(gridFile, System.Drawing.Imaging.ImageFormat.Gif);
			bmp.Dispose();
			return sb.ToString();
		}

	}

}
