/*
 * Tests the crossword source against the local Site. A full read must give both clue lists as HTML
 * and a grid image whose size and cells follow the display size, and CleanUp must delete that
 * image. Broken pages, broken data and an unreachable server must each give null. Matching must
 * need an equal name and URL.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace web2book {
	public class XWordSourceTests {
		/// <summary>
		/// Makes the source through the group's list, as the example program does, and asks for
		/// depth 2. The source is passed out so a test can call CleanUp on it.
		/// </summary>
		static string GetHtml (string url, int displayWidth, int displayHeight, out XWordSource source) {
			ISource group = new ReadXWord();
			source = (XWordSource)group.DataSource.AddNew();
			source.Url = url;
			return source.GetHtml(group, displayWidth, displayHeight, 2, new StringBuilder());
		}

		[Fact]
		public void GetHtmlGivesTheCluesAndDrawsTheGrid () {
			using (Site site = new Site()) {
				XWordSource source;
				string html = GetHtml(site.Root + "xword.html", 120, 300, out source);
				Assert.Contains("<B>Across</B>", html);
				Assert.Contains("<B>1&nbsp;</B>Taxi &amp; the like<BR>", html);
				Assert.Contains("<B>3&nbsp;</B>Night bird<BR>", html);
				Assert.Contains("<B>5&nbsp;</B>Colour of a stop sign<BR>", html);
				Assert.Contains("<B>6&nbsp;</B>So far<BR>", html);
				Assert.Contains("<B>Down</B>", html);
				Assert.Contains("<B>1&nbsp;</B>Auto<BR>", html);
				Assert.Contains("<B>2&nbsp;</B>Torso<BR>", html);
				Assert.Contains("<B>4&nbsp;</B>Parking area<BR>", html);
				int start = html.IndexOf("file://") + 7;
				string gridFile = html.Substring(start, html.IndexOf('"', start) - start);
				using (Bitmap bmp = new Bitmap(gridFile)) {
					// 5 by 4 cells of Math.Min(30, 120/6, 300/5) = 20 pixels, and the border
					Assert.Equal(101, bmp.Width);
					Assert.Equal(81, bmp.Height);
					Assert.True(bmp.GetPixel(70, 10).GetBrightness() < 0.1);	// row 1, column 4: black
					Assert.True(bmp.GetPixel(10, 70).GetBrightness() < 0.1);	// row 4, column 1: black
					Assert.True(bmp.GetPixel(70, 30).GetBrightness() > 0.9);	// row 2, column 4: no number
					bool numbered = false;	// 4 Down starts at row 2, column 5
					// Column c and row r, counted from 1, span x from 20(c-1) to 20c and y
					// likewise, so x 81 to 99 and y 21 to 39 is the inside of row 2, column 5
					// without its grid lines.
					for (int x = 81; x < 100; x++) {
						for (int y = 21; y < 40; y++) {
							numbered |= bmp.GetPixel(x, y).GetBrightness() < 0.5;
						}
					}
					Assert.True(numbered);
				}
				source.CleanUp();
				// CleanUp must delete the image that GetHtml wrote.
				Assert.False(File.Exists(gridFile));
			}
		}

		[Theory]
		[InlineData("no applet")]
		[InlineData("zero width")]
		[InlineData("cut in the header")]
		[InlineData("cut in the clues")]
		[InlineData("closed port")]
		public void GetHtmlGivesNullWhenNoCrosswordCanBeRead (string fault) {
			using (Site site = new Site()) {
				string url = site.Root + "xword.html";
				byte[] data = site.Files["/xword.dat"];
				if (fault == "no applet") {
					site.Files["/xword.html"] = Encoding.ASCII.GetBytes("<HTML><BODY>No puzzle today</BODY></HTML>");
				}
				else if (fault == "zero width") {
					data[29] = 0;	// after the flags, the description and the version
				}
				else if (fault == "cut in the header") {
					Array.Resize(ref data, 31);
				}
				else if (fault == "cut in the clues") {
					// Dropping the last 3 bytes leaves the header whole but ends the data before
					// the clues do.
					Array.Resize(ref data, data.Length - 3);
				}
				else {
					// A port just released by FreePort has no listener, so the page request cannot
					// connect.
					url = "http://127.0.0.1:" + Site.FreePort() + "/xword.html";
				}
				// Needed after Array.Resize, which makes a new array; for the other faults it puts
				// back the same array.
				site.Files["/xword.dat"] = data;
				XWordSource source;
				// Each fault must make GetHtml return null; an exception fails the test.
				Assert.Null(GetHtml(url, 600, 800, out source));
			}
		}

		[Fact]
		public void MatchNeedsTheSameNameAndUrl () {
			XWordSource source = new XWordSource("Daily", "", true, "http://127.0.0.1/a.html");
			// Comment and Enabled play no part in a match.
			Assert.True(source.Match(new XWordSource("Daily", "other", false, "http://127.0.0.1/a.html")));
			Assert.False(source.Match(new XWordSource("Daily", "", true, "http://127.0.0.1/b.html")));
			Assert.False(source.Match(new XWordSource("Weekly", "", true, "http://127.0.0.1/a.html")));
		}
	}

}
