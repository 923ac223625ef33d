using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using MeltaRo;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Diarium
{
	/// <summary>
	/// Writes the entries of a date range to a Word (.docx), text (.txt) or HTML (.html) file, in
	/// the order of Helper.ExportFormats, with the fields chosen on the export screen. One file
	/// comes back as it is; several files (one per entry, or media saved beside the text) come
	/// back packed in a zip.
	/// </summary>
	public static class ExportHelper
	{
		const int FormatDocx = 0;
		const int FormatTxt = 1;
		const int FormatHtml = 2;

		static readonly string[] fileEndings = { ".docx", ".txt", ".html" };

		/// <summary>
		/// Which fields go into the export, in the order of the export screen's data list.
		/// </summary>
		class Fields
		{
			public bool Date, Text, Mood, Location, MediaFiles, Weather, Sun, LunarPhase, Tags;
			public bool SeparateMediaFiles;
			public int Format;
		}

		/// <summary>
		/// Runs in the background and returns the full path of the produced file, in the cache
		/// folder "export" (emptied at each export). start and end are whole days, both included.
		/// tagFilter, when given, keeps only entries carrying at least one of its tags; its
		/// AddDiaryTag placeholder is ignored, and with no real tag in it nothing is filtered.
		/// </summary>
		public static Task<string> ExportEntry(DateTime start, DateTime end, bool separateFiles, bool date, bool text, bool mood, bool location, bool mediaFiles, bool weather, bool sun, bool lunarPhase, bool tags, bool separateMediaFiles, int format, IList<DiaryTag> tagFilter)
		{
			var fields = new Fields
			{
				Date = date,
				Text = text,
				Mood = mood,
				Location = location,
				MediaFiles = mediaFiles,
				Weather = weather,
				Sun = sun,
				LunarPhase = lunarPhase,
				Tags = tags,
				SeparateMediaFiles = separateMediaFiles,
				Format = format
			};

			var filter = tagFilter?.Where(x => !(x is AddDiaryTag)).Select(x => x.DiaryTagId).ToHashSet();
			if (filter != null && filter.Count == 0)
				filter = null;

			return Task.Run(() => Export(start.Date, end.Date, separateFiles, fields, filter));
		}

		static string Export(DateTime start, DateTime end, bool separateFiles, Fields fields, HashSet<long> tagFilter)
		{
			string folder = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "export");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);

			// Everything that goes into the result is written here first.
			string contentFolder = Path.Combine(folder, "content");
			Directory.CreateDirectory(contentFolder);

			string fileEnding = fileEndings[fields.Format];
			var media = new MediaFolder(contentFolder);
			var entries = LoadEntries(start, end, fields, tagFilter);
			var documents = new List<string>();

			if (separateFiles)
			{
				// One document per entry, named after its date and time.
				var names = new HashSet<string>();
				foreach (var entry in entries)
				{
					string path = Path.Combine(contentFolder, UniqueName(names, entry.DiaryEntryId.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture), fileEnding));
					WriteDocument(path, new[] { entry }, fields, media);
					documents.Add(path);
				}
			}
			else
			{
				string path = Path.Combine(contentFolder, "Diarium " + start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " - " + end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + fileEnding);
				WriteDocument(path, entries, fields, media);
				documents.Add(path);
			}

			// A single document without media beside it is handed over as it is.
			if (documents.Count == 1 && !media.Any)
			{
				string result = Path.Combine(folder, Path.GetFileName(documents[0]));
				File.Move(documents[0], result);
				Directory.Delete(contentFolder, true);
				return result;
			}

			string zipPath = Path.Combine(folder, "Diarium " + start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " - " + end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".zip");
			ZipFile.CreateFromDirectory(contentFolder, zipPath);
			Directory.Delete(contentFolder, true);
			return zipPath;
		}

		/// <summary>
		/// The entries of the range, oldest first, one at a time so that only one entry's media
		/// are held in memory.
		/// </summary>
		static IEnumerable<DiaryEntry> LoadEntries(DateTime start, DateTime end, Fields fields, HashSet<long> tagFilter)
		{
			foreach (var id in DatabaseHelper.LookupBetweenDates(start, end.AddDays(1)).OrderBy(x => x).ToList())
			{
				var entry = DatabaseHelper.GetEntry(id, fields.MediaFiles ? RetrieveMedia.All : RetrieveMedia.None, true);
				if (entry == null)
					continue;

				if ((fields.Tags || tagFilter != null) && !entry.TagsLoaded)
					DatabaseHelper.LoadTags(entry, null);

				if (tagFilter != null && !entry.Tags.Any(x => tagFilter.Contains(x.DiaryTagId)))
					continue;

				if (fields.MediaFiles)
					foreach (var item in entry.Media)
						DatabaseHelper.EnsureMediaDataLoaded(item);

				yield return entry;
			}
		}

		static void WriteDocument(string path, IEnumerable<DiaryEntry> entries, Fields fields, MediaFolder media)
		{
			switch (fields.Format)
			{
				case FormatDocx:
					WriteDocx(path, entries, fields, media);
					break;
				case FormatTxt:
					WriteTxt(path, entries, fields, media);
					break;
				case FormatHtml:
					WriteHtml(path, entries, fields, media);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(fields.Format));
			}
		}

		/// <summary>
		/// The chosen one-line fields of an entry as label and value, in the order of the export
		/// screen; fields the entry does not have are left out.
		/// </summary>
		static List<(string label, string value)> GetDetails(DiaryEntry entry, Fields fields)
		{
			var details = new List<(string, string)>();

			if (fields.Mood && entry.HasRating)
				details.Add((Tools.GetString(Resource.String.mood), entry.RatingText));

			if (fields.Location && entry.HasLocation)
				details.Add((Tools.GetString(Resource.String.location), entry.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + ", " + entry.Longitude.ToString("0.#####", CultureInfo.InvariantCulture)));

			if (fields.Weather)
			{
				var weather = entry.Events.Find(x => x.Type == EventType.Weather);
				if (weather != null)
					details.Add((Tools.GetString(Resource.String.weather), weather.Content));
			}

			if (fields.Sun && entry.HasLocation)
			{
				var sun = WeatherHelper.GetSunEvent(entry);
				if (sun != null)
					details.Add((Tools.GetString(Resource.String.sun), sun.Content));
			}

			if (fields.LunarPhase)
			{
				var moon = WeatherHelper.GetMoonEvent(entry.DiaryEntryId.Date);
				if (moon != null)
					details.Add((Tools.GetString(Resource.String.lunarphase), moon.ValueFormatted));
			}

			if (fields.Tags && entry.Tags.Count > 0)
				details.Add((Tools.GetString(Resource.String.tags), string.Join(", ", entry.Tags.Select(x => x.ValueFormatted))));

			return details;
		}

		static string GetDateText(DiaryEntry entry)
		{
			return Tools.ToLongDateStringFixed(entry.DiaryEntryId) + " " + Tools.ToShortTimeStringFixed(entry.DiaryEntryId);
		}

		static bool IsImage(DiaryMedia media) => media.Type == MediaType.Image || media.Type == MediaType.Drawing;

		/// <summary>
		/// The entry's own stored media with data, in their order.
		/// </summary>
		static IEnumerable<DiaryMedia> GetMedia(DiaryEntry entry, Fields fields)
		{
			if (!fields.MediaFiles)
				return Enumerable.Empty<DiaryMedia>();

			return entry.Media.Where(x => x.Data != null && !x.IsSocialMedia && x.Type != MediaType.CameraRoll).OrderBy(x => x.Index);
		}

		#region txt

		static void WriteTxt(string path, IEnumerable<DiaryEntry> entries, Fields fields, MediaFolder media)
		{
			var sb = new StringBuilder();

			foreach (var entry in entries)
			{
				if (sb.Length > 0)
					sb.Append("\n\n----------------------------------------\n\n");

				if (fields.Date)
					sb.Append(GetDateText(entry)).Append('\n');

				if (fields.Text)
				{
					if (!string.IsNullOrEmpty(entry.Heading))
						sb.Append(entry.Heading).Append('\n');
					sb.Append(Helper.ToPlainText(entry.Text)).Append('\n');
				}

				var details = GetDetails(entry, fields);
				if (details.Count > 0)
				{
					sb.Append('\n');
					foreach (var (label, value) in details)
						sb.Append(label).Append(": ").Append(value).Append('\n');
				}

				// Text has no room for media, so they are always saved beside it.
				var files = GetMedia(entry, fields).Select(x => media.Save(entry, x)).ToList();
				if (files.Count > 0)
					sb.Append(Tools.GetString(Resource.String.mediafiles)).Append(": ").Append(string.Join(", ", files)).Append('\n');
			}

			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}

		#endregion

		#region html

		static void WriteHtml(string path, IEnumerable<DiaryEntry> entries, Fields fields, MediaFolder media)
		{
			using var writer = new StreamWriter(path, false, new UTF8Encoding(false));

			writer.Write("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n<title>Diarium</title>\n");
			writer.Write("<style>body{font-family:sans-serif;max-width:50em;margin:auto;padding:1em}article{margin-bottom:3em}.details{color:#555}img,video{max-width:100%;display:block;margin:.5em 0}</style>\n");
			writer.Write("</head>\n<body>\n");

			foreach (var entry in entries)
			{
				writer.Write("<article>\n");

				if (fields.Date)
					writer.Write("<h2>" + Helper.HtmlEncode(GetDateText(entry)) + "</h2>\n");

				if (fields.Text)
				{
					if (!string.IsNullOrEmpty(entry.Heading))
						writer.Write("<h3>" + Helper.HtmlEncode(entry.Heading) + "</h3>\n");
					// The entry text is already HTML.
					writer.Write(entry.Text + "\n");
				}

				var details = GetDetails(entry, fields);
				if (details.Count > 0)
				{
					writer.Write("<div class=\"details\">\n");
					foreach (var (label, value) in details)
						writer.Write("<p><b>" + Helper.HtmlEncode(label) + ":</b> " + Helper.HtmlEncode(value) + "</p>\n");
					writer.Write("</div>\n");
				}

				foreach (var item in GetMedia(entry, fields))
				{
					// Saved beside the page and linked, or put into the page as a data URI.
					string source = fields.SeparateMediaFiles
						? string.Join("/", media.Save(entry, item).Split('/').Select(Uri.EscapeDataString))
						: "data:" + Tools.GetMimeType(item.FileEnding ?? "") + ";base64," + Convert.ToBase64String(item.Data);
					string name = Helper.HtmlEncode(item.FullName);

					writer.Write(item.Type switch
					{
						MediaType.Image or MediaType.Drawing => $"<img src=\"{source}\" alt=\"{name}\">\n",
						MediaType.Audio => $"<audio controls src=\"{source}\" title=\"{name}\"></audio>\n",
						MediaType.Video => $"<video controls src=\"{source}\" title=\"{name}\"></video>\n",
						_ => $"<p><a href=\"{source}\" download=\"{name}\">{name}</a></p>\n"
					});
				}

				writer.Write("</article>\n");
			}

			writer.Write("</body>\n</html>\n");
		}

		#endregion

		#region docx

		/// <summary>
		/// Formatting carried down the HTML tree while turning it into Word runs.
		/// </summary>
		struct RunFormat
		{
			public bool Bold, Italic, Underline, Strike, Link;
			public int HalfPoints;
		}

		static void WriteDocx(string path, IEnumerable<DiaryEntry> entries, Fields fields, MediaFolder media)
		{
			using var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
			var mainPart = document.AddMainDocumentPart();
			var body = new Body();
			mainPart.Document = new Document(body);

			uint pictureId = 1;
			bool first = true;

			foreach (var entry in entries)
			{
				// Each entry after the first starts on a new page.
				if (!first)
					body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
				first = false;

				if (fields.Date)
					body.AppendChild(new Paragraph(MakeRun(GetDateText(entry), new RunFormat { Bold = true, HalfPoints = 32 })));

				if (fields.Text)
				{
					if (!string.IsNullOrEmpty(entry.Heading))
						body.AppendChild(new Paragraph(MakeRun(entry.Heading, new RunFormat { Bold = true, HalfPoints = 28 })));

					foreach (var paragraph in HtmlToParagraphs(entry.Text, mainPart))
						body.AppendChild(paragraph);
				}

				var details = GetDetails(entry, fields);
				if (details.Count > 0)
				{
					body.AppendChild(new Paragraph());
					foreach (var (label, value) in details)
						body.AppendChild(new Paragraph(MakeRun(label + ": ", new RunFormat { Bold = true }), MakeRun(value, new RunFormat())));
				}

				var otherFiles = new List<string>();

				foreach (var item in GetMedia(entry, fields))
				{
					// Pictures Word can show go into the document unless media are to be kept
					// apart; everything else is saved beside it and named.
					var imageType = IsImage(item) && !fields.SeparateMediaFiles ? GetImagePartType(item.FileEnding) : null;
					var size = imageType != null ? GetImageSize(item.Data) : null;

					if (imageType != null && size != null)
						body.AppendChild(new Paragraph(new Run(MakePicture(mainPart, item, imageType.Value, size.Value, pictureId++))));
					else
						otherFiles.Add(media.Save(entry, item));
				}

				if (otherFiles.Count > 0)
					body.AppendChild(new Paragraph(MakeRun(Tools.GetString(Resource.String.mediafiles) + ": ", new RunFormat { Bold = true }), MakeRun(string.Join(", ", otherFiles), new RunFormat())));
			}

			mainPart.Document.Save();
		}

		static Run MakeRun(string text, RunFormat format)
		{
			var properties = new RunProperties();

			// The schema fixes the order of these elements.
			if (format.Bold)
				properties.AppendChild(new Bold());
			if (format.Italic)
				properties.AppendChild(new Italic());
			if (format.Strike)
				properties.AppendChild(new Strike());
			if (format.Link)
				properties.AppendChild(new Color { Val = "0563C1" });
			if (format.HalfPoints > 0)
				properties.AppendChild(new FontSize { Val = format.HalfPoints.ToString(CultureInfo.InvariantCulture) });
			if (format.Underline || format.Link)
				properties.AppendChild(new Underline { Val = UnderlineValues.Single });

			var run = new Run();
			if (properties.HasChildren)
				run.AppendChild(properties);
			run.AppendChild(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
			return run;
		}

		/// <summary>
		/// The app's entry HTML (paragraphs, bullet and numbered lists, bold, italic, underline,
		/// strike-through and links) as Word paragraphs.
		/// </summary>
		static IEnumerable<Paragraph> HtmlToParagraphs(string html, MainDocumentPart mainPart)
		{
			var doc = new HtmlDocument();
			doc.LoadHtml(html ?? "");

			foreach (var node in doc.DocumentNode.ChildNodes)
			{
				if (node.Name == "ul" || node.Name == "ol")
				{
					int number = 1;
					foreach (var li in node.ChildNodes.Where(x => x.Name == "li"))
					{
						var paragraph = new Paragraph(new ParagraphProperties(new Indentation { Left = "360" }));
						paragraph.AppendChild(MakeRun(node.Name == "ul" ? "• " : number++ + ". ", new RunFormat()));
						AddRuns(paragraph, li, new RunFormat(), mainPart);
						yield return paragraph;
					}
				}
				else if (node.NodeType == HtmlNodeType.Text)
				{
					if (!string.IsNullOrWhiteSpace(node.InnerText))
						yield return new Paragraph(MakeRun(WebUtility.HtmlDecode(node.InnerText), new RunFormat()));
				}
				else
				{
					var paragraph = new Paragraph();
					AddRuns(paragraph, node, new RunFormat(), mainPart);
					yield return paragraph;
				}
			}
		}

		static void AddRuns(OpenXmlElement parent, HtmlNode node, RunFormat format, MainDocumentPart mainPart)
		{
			foreach (var child in node.ChildNodes)
			{
				var childFormat = format;

				switch (child.Name)
				{
					case "#text":
						string text = WebUtility.HtmlDecode(child.InnerText);
						if (text.Length > 0)
							parent.AppendChild(MakeRun(text, format));
						continue;
					case "br":
						parent.AppendChild(new Run(new Break()));
						continue;
					case "strong":
					case "b":
						childFormat.Bold = true;
						break;
					case "em":
					case "i":
						childFormat.Italic = true;
						break;
					case "u":
						childFormat.Underline = true;
						break;
					case "s":
					case "strike":
					case "del":
						childFormat.Strike = true;
						break;
					case "a":
						string href = WebUtility.HtmlDecode(child.GetAttributeValue("href", ""));
						if (Uri.TryCreate(href, UriKind.Absolute, out Uri uri))
						{
							var relationship = mainPart.AddHyperlinkRelationship(uri, true);
							var hyperlink = new Hyperlink { Id = relationship.Id };
							childFormat.Link = true;
							AddRuns(hyperlink, child, childFormat, mainPart);
							parent.AppendChild(hyperlink);
							continue;
						}
						break;
				}

				AddRuns(parent, child, childFormat, mainPart);
			}
		}

		static PartTypeInfo? GetImagePartType(string fileEnding)
		{
			switch (fileEnding?.ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg":
					return ImagePartType.Jpeg;
				case ".png":
					return ImagePartType.Png;
				case ".gif":
					return ImagePartType.Gif;
				case ".bmp":
					return ImagePartType.Bmp;
				default:
					return null;
			}
		}

		/// <summary>
		/// Width and height in pixels from a JPEG, PNG, GIF or BMP header; null if the data is
		/// none of these.
		/// </summary>
		static (int width, int height)? GetImageSize(byte[] data)
		{
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				return (ReadBigEndian(data, 16, 4), ReadBigEndian(data, 20, 4));

			if (data.Length > 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
				return (data[6] | data[7] << 8, data[8] | data[9] << 8);

			if (data.Length > 26 && data[0] == 'B' && data[1] == 'M')
				return (BitConverter.ToInt32(data, 18), Math.Abs(BitConverter.ToInt32(data, 22)));

			if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				// Walks the JPEG segments up to the start-of-frame marker, which holds the size.
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF)
						return null;
					byte marker = data[i + 1];
					if (marker == 0xFF)
					{
						i++;
						continue;
					}
					int length = ReadBigEndian(data, i + 2, 2);
					bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (startOfFrame)
						return (ReadBigEndian(data, i + 7, 2), ReadBigEndian(data, i + 5, 2));
					i += 2 + length;
				}
			}

			return null;
		}

		static int ReadBigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = value << 8 | data[offset + i];
			return value;
		}

		/// <summary>
		/// An inline picture, at most 6 inches wide, its pixels taken at 96 dpi.
		/// </summary>
		static Drawing MakePicture(MainDocumentPart mainPart, DiaryMedia media, PartTypeInfo imageType, (int width, int height) size, uint id)
		{
			var imagePart = mainPart.AddImagePart(imageType);
			using (var stream = new MemoryStream(media.Data))
				imagePart.FeedData(stream);
			string relationshipId = mainPart.GetIdOfPart(imagePart);

			const long emuPerPixel = 9525;
			const long maxWidth = 6 * 914400;
			long cx = size.width * emuPerPixel;
			long cy = size.height * emuPerPixel;
			if (cx > maxWidth)
			{
				cy = cy * maxWidth / cx;
				cx = maxWidth;
			}

			string name = media.FullName;

			return new Drawing(
				new DW.Inline(
					new DW.Extent { Cx = cx, Cy = cy },
					new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
					new DW.DocProperties { Id = id, Name = name },
					new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
					new A.Graphic(
						new A.GraphicData(
							new PIC.Picture(
								new PIC.NonVisualPictureProperties(
									new PIC.NonVisualDrawingProperties { Id = 0U, Name = name },
									new PIC.NonVisualPictureDrawingProperties()),
								new PIC.BlipFill(
									new A.Blip { Embed = relationshipId },
									new A.Stretch(new A.FillRectangle())),
								new PIC.ShapeProperties(
									new A.Transform2D(
										new A.Offset { X = 0L, Y = 0L },
										new A.Extents { Cx = cx, Cy = cy }),
									new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }))
						) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
				) { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U });
		}

		#endregion

		static string UniqueName(HashSet<string> names, string name, string fileEnding)
		{
			string candidate = name + fileEnding;
			for (int i = 2; !names.Add(candidate); i++)
				candidate = name + " (" + i + ")" + fileEnding;
			return candidate;
		}

		/// <summary>
		/// Media saved as files in the "media" folder beside the documents, named after the entry's
		/// date and time and the media's own name.
		/// </summary>
		class MediaFolder
		{
			readonly string folder;
			readonly HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			readonly Dictionary<Guid, string> saved = new Dictionary<Guid, string>();

			public MediaFolder(string contentFolder)
			{
				folder = Path.Combine(contentFolder, "media");
			}

			public bool Any => saved.Count > 0;

			/// <summary>
			/// Writes the media once and returns its path relative to the documents, with '/'.
			/// </summary>
			public string Save(DiaryEntry entry, DiaryMedia media)
			{
				if (saved.TryGetValue(media.DiaryMediaId, out string existing))
					return existing;

				Directory.CreateDirectory(folder);

				string baseName = entry.DiaryEntryId.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture) + " " + string.Concat((media.Name ?? "").Split(Path.GetInvalidFileNameChars()));
				string fileName = UniqueName(names, baseName.Trim(), media.FileEnding ?? "");
				File.WriteAllBytes(Path.Combine(folder, fileName), media.Data);

				string relative = "media/" + fileName;
				saved[media.DiaryMediaId] = relative;
				return relative;
			}
		}
	}
}
