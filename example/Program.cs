/*
 * Runs one crossword source from the command line, given a page URL and an output path. It adds a
 * source to the ReadXWord group's list and prints the group's name and the source's primary
 * fields. It then writes the source's HTML to the output file. It exits with 2 on too few
 * arguments and 1 when no HTML comes back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace web2book {
	// Does the loading program's part for the crossword source: makes it, sets it up and asks it for its page.
	class Program {
		static int Main (string[] args) {
			if (args.Length < 2) {
				Console.Error.WriteLine("usage: dotnet run --project example -- PAGE-URL OUT.html");
				return 2;
			}
			ISource group = new ReadXWord();
			IContentSourceList sources = group.DataSource;
			// AddNew both makes the source and puts it in the group's list; the cast throws if the
			// group makes something that is not a WebContentSource.
			WebContentSource source = (WebContentSource)sources.AddNew();
			source.Url = args[0];
			source.Name = Path.GetFileNameWithoutExtension(args[1]);
			source.Enabled = true;
			Console.WriteLine(group.SourceName);
			foreach (string field in group.PrimaryFields) {
				Console.WriteLine("{0}: {1}", field, TypeDescriptor.GetProperties(source)[field].GetValue(source));
			}
			string html = source.GetHtml(group, 600, 800, 2, new StringBuilder());
			if (html == null) {
				Console.Error.WriteLine("No crossword found at {0}", args[0]);
				return 1;
			}
			File.WriteAllText(args[1], html);
			Console.WriteLine(Path.GetFullPath(args[1]));
			// Waits for Enter before CleanUp, which for the crossword source deletes the grid
			// image the written page links to.
			Console.ReadLine();
			source.CleanUp();
			return 0;
		}
	}

}
