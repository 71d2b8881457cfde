using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Dravoto.Models.AdminModels;
using Dravoto.Models.JobModels;
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.VocabularyModels;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>
    /// The rules of 002 (Dravoto.Models) that the app's jobs rest on: template codes and names,
    /// specifiers, the photo log tree, EXIF and capture metadata.
    /// </summary>
    public class ModelsTests
    {
        private static Tag T(string code, string name) => new Tag { Code = code, Name = name };

        /// <summary>
        /// A lexicon with TEMPLATE tags and a SECTION tag set, and a log L1 made the way the app
        /// makes one: sections A and B, each with a clone of set G1 holding a clone of photo 7.
        /// </summary>
        private static PhotoLog CreateLog()
        {
            var lexicon = new Lexicon
            {
                Code = "LEX",
                TagSets =
                {
                    new TagSet
                    {
                        Code = "TEMPLATE",
                        Tags =
                        {
                            T("PhotoLogSection.Code", "{LOG}-{SECTION}"),
                            T("PhotoSet.Code", "{PhotoLogSection.Code}{GROUP:-}"),
                            T("Photo.Code", "{PhotoSet.Code}-{PHOTO}{?SUB:-}"),
                            T("PhotoSet.ShortName", "{SECTION} {GROUP:(^)}"),
                            T("Photo.ShortName", "{VIEW|PHOTO:[7=Seventh;8='']}"),
                            T("Photo.FullName", "{Photo.ShortName} of {PhotoSet.ShortName}, {Var.When}"),
                            T("Var.When", "{Now:^yyyy^}"),
                        }
                    },
                    new TagSet { Code = "SECTION", Tags = { T("A", "Alpha_Section") } },
                }
            };
            var photos = new[] { Photo.Create("PHOTO=7") };
            var sets = PhotoSet.CreateList("GROUP=G1", 0, "", photos);
            var sections = PhotoLogSection.CreateList("SECTION=A,B", 0, "", sets);
            return PhotoLog.Create(lexicon, "LOG=L1", "L1", "Log one", sections);
        }

        private static PhotoLogSection Section(PhotoLog log, string value) =>
            log.PhotoLogSections.Single(s => s.SpecifierSet["SECTION"].Value == value);

        [Fact]
        public void RefreshCodes_BuildsEachLevelsCodeFromTemplatesAndParentCodes()
        {
            var log = CreateLog();

            log.RefreshCodes();

            var sectionA = Section(log, "A");
            var setA = sectionA.PhotoSets.Single();
            var photoA = setA.Photos.Single();
            Assert.Equal("L1-A", sectionA.Code);
            // {PhotoLogSection.Code} is a member path; {GROUP:-} a prefix format.
            Assert.Equal("L1-A-G1", setA.Code);
            // The optional {?SUB:-} collapses without leaving its prefix behind.
            Assert.Equal("L1-A-G1-7", photoA.Code);
            // Each section has its own clones of the set and the photo.
            var photoB = Section(log, "B").PhotoSets.Single().Photos.Single();
            Assert.Equal("L1-B-G1-7", photoB.Code);
            Assert.Equal(new[] { "L1-A-G1-7", "L1-B-G1-7" }, log.AllPhotos.Select(p => p.Code).OrderBy(c => c));
        }

        [Fact]
        public void NameTemplates_ResolveTagNamesMembersAndNestedTemplates()
        {
            var log = CreateLog();
            log.RefreshCodes();
            var setA = Section(log, "A").PhotoSets.Single();
            var photoA = setA.Photos.Single();
            var setB = Section(log, "B").PhotoSets.Single();

            // SECTION=A is named through the SECTION tag set, underscores become spaces, and
            // {GROUP:(^)} puts the raw value where the caret is.
            Assert.Equal("Alpha Section (G1)", setA.ShortName);
            // A value with no tag in its set keeps the raw value.
            Assert.Equal("B (G1)", setB.ShortName);
            // {VIEW|PHOTO:[7=Seventh;...]}: the first key found wins, and the map renames it.
            Assert.Equal("Seventh", photoA.ShortName);
            // {Photo.ShortName} and {Var.When} are no members of a Photo, so they fall back to the
            // TEMPLATE tags of that name; {PhotoSet.ShortName} is a member path; {Now:^yyyy^} is a
            // formatted member reached through a nested template.
            Assert.Equal($"Seventh of Alpha Section (G1), {DateTime.Now.Year}", photoA.FullName);
            // A path may call a method; a null link or a missing member, with no template of
            // that name, leaves the token visible.
            Assert.Equal("l1-a-g1 {Job.Code} {Nope}", photoA.EvaluateNameTemplateString("{PhotoSet.Code.ToLower()} {Job.Code} {Nope}"));
            // A repeated word is dropped, a word that ends like the next one is kept.
            Assert.Equal("Pole in main in hall", photoA.EvaluateNameTemplateString("Pole in in main in hall"));
        }

        [Fact]
        public void Specifiers_AreParsedInOrderCombinedNearestFirstAndMultipliedByCreateList()
        {
            // Keys keep their input order, and one level of quotes is stripped.
            var list = Specifier.CreateList("LOG=L1&NOTE='a b'&SIDE=North");
            Assert.Equal(new[] { "LOG", "NOTE", "SIDE" }, list.Select(s => s.Key));
            Assert.Equal("a b", list[1].Value);
            var set = SpecifierSet.Create("LOG=L1&NOTE='a b'&SIDE=North");
            Assert.Equal("LOG=L1&NOTE=a b&SIDE=North", set.ToQueryString());
            Assert.Equal("North", set["side"].Value);

            // log -> section -> set -> photo, the nearest level wins.
            var photo = Photo.Create("PHOTO=7&SIDE=South");
            var photoSet = PhotoSet.Create("GROUP=G1&LEVEL=2", 0, "", new[] { photo });
            var section = PhotoLogSection.Create("SECTION=A&SIDE=East", 0, "", new[] { photoSet });
            var log = PhotoLog.Create(new Lexicon(), "LOG=L1&SIDE=North&LEVEL=1", "L1", "Log one", new[] { section });
            log.RefreshCodes();
            string Value(Dictionary<string, Specifier> d, string key) => d[key].Value;
            Assert.Equal("L1", Value(log.CompositeEntityAttibuteDictionary, "LOG"));
            Assert.Equal("East", Value(section.CompositeSpecifierDictionary, "SIDE"));
            Assert.Equal("1", Value(section.CompositeSpecifierDictionary, "LEVEL"));
            Assert.Equal("East", Value(photoSet.CompositeSpecifierDictionary, "SIDE"));
            Assert.Equal("2", Value(photoSet.CompositeSpecifierDictionary, "LEVEL"));
            var composite = photo.CompositeSpecifierDictionary;
            Assert.Equal("South", Value(composite, "SIDE"));
            Assert.Equal("2", Value(composite, "LEVEL"));
            Assert.Equal(new[] { "GROUP", "LEVEL", "LOG", "PHOTO", "SECTION", "SIDE" }, composite.Keys.OrderBy(k => k));

            // One section per combination, the last key turning fastest, in input key order.
            var sections = PhotoLogSection.CreateList("SIDE=N,S&LEVEL=1,2,3", 5, "", new[] { photoSet });
            Assert.Equal(new[] { "SIDE=N&LEVEL=1", "SIDE=N&LEVEL=2", "SIDE=N&LEVEL=3", "SIDE=S&LEVEL=1", "SIDE=S&LEVEL=2", "SIDE=S&LEVEL=3" },
                sections.Select(s => s.SpecifierValues));
            Assert.Equal(new[] { 5, 6, 7, 8, 9, 10 }, sections.Select(s => s.DisplayOrder));
            Assert.NotSame(sections[0].PhotoSets.Single(), sections[1].PhotoSets.Single());
            Assert.Equal(new[] { "GROUP=G1&VIEW=x", "GROUP=G2&VIEW=x" },
                PhotoSet.CreateList("GROUP=G1,G2&VIEW=x").Select(s => s.SpecifierValues));
            Assert.Empty(PhotoLogSection.CreateList(""));

            // A clone of a section whose photos and specifiers were read describes its own copies.
            Assert.Same(photo, section.AllPhotos.Single());
            var clone = PhotoLogSection.Clone(section);
            Assert.Same(clone.PhotoSets.Single().Photos.Single(), clone.AllPhotos.Single());
            Assert.Same(clone.SpecifierSet["SECTION"], clone.CompositeSpecifierDictionary["SECTION"]);
        }

        [Fact]
        public void ParentsAndChildren_AssembleThePhotoLogAndLexiconTrees()
        {
            // Rows as the database gives them, joined the way 001's repositories join them.
            var log = new PhotoLog { Id = 1, Code = "L1" };
            var sections = new List<PhotoLogSection>
            {
                new PhotoLogSection { Id = 10, PhotoLogId = 1 },
                new PhotoLogSection { Id = 11, PhotoLogId = 1 },
                new PhotoLogSection { Id = 12, PhotoLogId = 2 },
            };
            var sets = new List<PhotoSet> { new PhotoSet { Id = 20, PhotoLogSectionId = 10 }, new PhotoSet { Id = 21, PhotoLogSectionId = 11 } };
            var photos = new List<Photo> { new Photo { Id = 30, PhotoSetId = 20 }, new Photo { Id = 31, PhotoSetId = 20 } };
            var captures = new List<PhotoCapture>
            {
                new PhotoCapture { Id = 40, PhotoId = 30 },
                new PhotoCapture { Id = 41, PhotoId = 31 },
                new PhotoCapture { Id = 42, PhotoId = 99 },
            };

            log.AddChildren(sections.Where(e => e.ParentId == log.Id));
            foreach (var section in log.Children)
            {
                var sectionChildren = section as IParentEntity;
                sectionChildren.AddChildren(sets.Where(e => e.ParentId == sectionChildren.Id));
                foreach (var set in sectionChildren.Children)
                {
                    var setChildren = set as IParentEntity;
                    setChildren.AddChildren(photos.Where(e => e.ParentId == setChildren.Id));
                    foreach (var photo in setChildren.Children)
                    {
                        var photoChildren = photo as IParentEntity;
                        photoChildren.AddChildren(captures.Where(e => e.ParentId == photoChildren.Id));
                    }
                }
            }

            Assert.Equal(new[] { 10, 11 }, log.PhotoLogSections.Select(s => s.Id).OrderBy(i => i));
            Assert.Equal(new[] { 40, 41 }, log.AllPhotoCaptures.Select(c => c.Id).OrderBy(i => i));
            var capture = captures[0];
            Assert.Same(photos[0], capture.Parent);
            Assert.Same(sets[0], ((IChildEntity)photos[0]).Parent);
            Assert.Same(sections[0], ((IChildEntity)sets[0]).Parent);
            Assert.Same(log, ((IChildEntity)sections[0]).Parent);
            Assert.Same(log, capture.PhotoLog);
            Assert.Equal(1, ((IChildEntity)sections[1]).ParentId);
            Assert.Null(sections[2].PhotoLog);
            Assert.Null(captures[2].Photo);
            // A new capture added to a loaded photo takes the photo's id, as it is then stored.
            var added = new PhotoCapture();
            photos[1].AddChild(added);
            Assert.Equal(31, added.ParentId);
            Assert.Equal(2, photos[1].Children.Count);

            var lexicon = new Lexicon { Id = 5, Code = "LEX" };
            var tagSets = new List<TagSet> { new TagSet { Id = 50, LexiconId = 5, Code = "SECTION" }, new TagSet { Id = 51, LexiconId = 6, Code = "OTHER" } };
            var tags = new List<Tag> { new Tag { Id = 60, TagSetId = 50, Code = "A", Name = "Alpha" }, new Tag { Id = 61, TagSetId = 51, Code = "A", Name = "Other" } };

            lexicon.AddChildren(tagSets.Where(e => e.LexiconId == lexicon.Id).ToList());
            foreach (var ts in lexicon.TagSets)
            {
                ts.AddChildren(tags.Where(e => e.TagSetId == ts.Id));
            }

            Assert.Same(tagSets[0], lexicon.TagSets.Single());
            Assert.Same(lexicon, ((IChildEntity)tagSets[0]).Parent);
            Assert.Equal(5, ((IChildEntity)tagSets[0]).ParentId);
            Assert.Same(tagSets[0], tags[0].Parent);
            Assert.Equal(50, tags[0].ParentId);
            Assert.Equal("Alpha", lexicon.Find("section", "a").Name);

            // Lists of entities, as the repositories and a deserializer hand them in.
            var other = new Lexicon();
            other.AddChildren(new List<IEntity>(tagSets));
            Assert.Equal(2, other.TagSets.Count);
            var book = new SubjectBook();
            book.AddChild(new Category());
            var category = (Category)book.Children.Single();
            category.AddChild(new Subject());
            var subject = (Subject)category.Children.Single();
            subject.AddChild(new Detail());
            Assert.IsType<Detail>(subject.Children.Single());
            sets[0].Photos = photos;
            log.PhotoLogSections = sections;
            Assert.Equal(2, sets[0].Photos.Count);
            Assert.Equal(3, log.PhotoLogSections.Count);
        }

        [Fact]
        public void SettingsAndStoredForms_KeepEachValueUnderItsName()
        {
            new AppConfig(new AppSettings
            {
                FileStoreVolume = "store", JobFoldersFolder = "jobs", PhotoPhotosLocalRoot = "photos",
                PhotoOutboxLocalPath = Path.Combine("{PhotoLog.Code}", "out"), PhotoFileName = "{Photo.Code}.jpg",
                PhotoLoResImageUrlPath = "/lores", ImportTemplatesUrlPath = "/templates",
            });
            try
            {
                Assert.Equal(Path.Combine("store", "jobs", "photos"), AppConfig.PhotoPhotosLocalRoot);
                Assert.Equal(Path.Combine("store", "jobs", "P12", "out"), AppConfig.GetOutboxPath("P12"));
                Assert.Equal("{Photo.Code}.jpg", AppConfig.PhotoFileName);
                Assert.Equal("/lores", AppConfig.PhotoLoResImageUrlPath);
                // The template's name is encoded wherever it stands in the anchor.
                Assert.Equal("<a href='/templates/a&#39;b&lt;c&gt;.xlsx' download='a&#39;b&lt;c&gt;.xlsx'>a&#39;b&lt;c&gt;.xlsx</a>",
                    new Job { TemplateName = "a'b<c>.xlsx" }.TemplateLink);
            }
            finally
            {
                AppConfig.ConfigSettings = null;
            }

            // A stored pair keeps a value that holds '='.
            Assert.Equal("a=b", new PersistableKeyValuePairCollection { Data = "filter=a=b|x=1" }.AsDictionary()["filter"]);

            // A device written by a data contract serializer keeps its members.
            var serializer = new DataContractSerializer(typeof(Device));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new Device { Code = "D1", GpsLatitude = -33.8 });
            stream.Position = 0;
            var device = (Device)serializer.ReadObject(stream);
            Assert.Equal("D1", device.Code);
            Assert.Equal(-33.8, device.GpsLatitude);
        }

        #region A JPEG written by the test

        private static byte[] U16(int v) => BitConverter.GetBytes((ushort)v);
        private static byte[] U32(long v) => BitConverter.GetBytes((uint)v);
        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s + "\0");
        private static byte[] Rationals(params int[] parts) => parts.SelectMany(p => U32(p)).ToArray();

        /// <summary>
        /// One little-endian IFD placed at <paramref name="start"/> (from the TIFF header), with
        /// values over four bytes stored right after it. Entries are (tag, TIFF type, value bytes).
        /// </summary>
        private static byte[] Ifd(int start, params (int Tag, int Type, byte[] Data)[] entries)
        {
            var head = new List<byte>(U16(entries.Length));
            var tail = new List<byte>();
            var dataStart = start + 2 + 12 * entries.Length + 4;
            foreach (var (tag, type, data) in entries)
            {
                var size = type == 2 ? 1 : type == 3 ? 2 : type == 4 ? 4 : 8;
                head.AddRange(U16(tag).Concat(U16(type)).Concat(U32(data.Length / size)));
                if (data.Length <= 4)
                {
                    head.AddRange(data.Concat(new byte[4 - data.Length]));
                }
                else
                {
                    head.AddRange(U32(dataStart + tail.Count));
                    tail.AddRange(data);
                    if (tail.Count % 2 == 1) tail.Add(0);
                }
            }
            head.AddRange(U32(0));
            return head.Concat(tail).ToArray();
        }

        internal static byte[] CreateJpeg(string dateTaken = "2024:03:05 14:07:09")
        {
            const int exifStart = 8;
            var exif = Ifd(exifStart,
                (0x829D, 5, Rationals(28, 10)),                    // FNumber 2.8
                (0x8827, 3, U16(400)),                              // ISO
                (0x9003, 2, Ascii(dateTaken)),                      // DateTimeOriginal
                (0xA002, 4, U32(4032)));                            // PixelXDimension
            var gpsStart = exifStart + exif.Length;
            var gps = Ifd(gpsStart,
                (0x0001, 2, Ascii("S")),
                (0x0002, 5, Rationals(33, 1, 51, 1, 3156, 100)),
                (0x0003, 2, Ascii("E")),
                (0x0004, 5, Rationals(151, 1, 12, 1, 3000, 100)));
            var ifd0Start = gpsStart + gps.Length;
            var ifd0 = Ifd(ifd0Start,
                (0x010F, 2, Ascii("TestCam")),                      // Make
                (0x8769, 4, U32(exifStart)),
                (0x8825, 4, U32(gpsStart)));
            var tiff = Encoding.ASCII.GetBytes("II").Concat(U16(42)).Concat(U32(ifd0Start)).Concat(exif).Concat(gps).Concat(ifd0).ToArray();
            var app1Length = 2 + 6 + tiff.Length;
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(app1Length >> 8), (byte)app1Length }
                .Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(tiff).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        }

        #endregion

        [Fact]
        public void ExifProperties_ReadsCameraImageAndGpsTagsFromAJpegStream()
        {
            var stream = new MemoryStream(CreateJpeg());

            var exif = new ExifProperties(stream);

            Assert.Equal("TestCam", exif.Make);
            Assert.Equal(400, exif.ISOSpeed);
            Assert.Equal(2.8, exif.FNumber, 5);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), exif.DateTaken);
            Assert.Equal(4032u, exif.XPixels);
            // A southern latitude is negative; an eastern longitude positive.
            Assert.Equal(-(33 + 51 / 60.0 + 31.56 / 3600), exif.GPSLatitude, 5);
            Assert.Equal(151 + 12 / 60.0 + 30 / 3600.0, exif.GPSLongitude, 5);
            // The reader closes the stream that the app hands in.
            Assert.False(stream.CanRead);

            // Bytes that are no image leave every property at its default, without throwing.
            var none = new ExifProperties(new MemoryStream(new byte[] { 1, 2, 3 }));
            Assert.Null(none.Make);
            Assert.Equal(0, none.GPSLatitude);
            // A malformed capture date is left at its default, and the other tags are still read.
            var undated = new ExifProperties(new MemoryStream(CreateJpeg("2024:03:05")));
            Assert.Equal(default, undated.DateTaken);
            Assert.Equal(4032u, undated.XPixels);
        }

        [Fact]
        public void CaptureMetadata_RoundTripsThroughAnXmlFileAndString()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dravoto-models-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var meta = new CaptureMetadata
                {
                    EventType = CaptureEventType.NoteAdded,
                    EventTimestamp = new DateTime(2024, 3, 5, 14, 7, 9),
                    DeviceCode = "appuser",
                    PhotoCode = "L1-A-G1-7",
                    Latitude = -33.86,
                    Notes = "crack<by:appuser;date:240305140709>",
                    ExifProperties = new ExifProperties { Make = "TestCam", ISOSpeed = 400, GPSLatitude = -33.858767 },
                };
                var path = Path.Combine(dir, "capture.XML");

                meta.SaveToFile(path);
                var fromFile = CaptureMetadata.CreateFromFile(path);
                var fromString = CaptureMetadata.CreateFromXmlString(File.ReadAllText(path));

                foreach (var back in new[] { fromFile, fromString })
                {
                    Assert.Equal(CaptureEventType.NoteAdded, back.EventType);
                    Assert.Equal(meta.EventTimestamp, back.EventTimestamp);
                    Assert.Equal("L1-A-G1-7", back.PhotoCode);
                    Assert.Equal(-33.86, back.Latitude);
                    Assert.Equal(meta.Notes, back.Notes);
                    Assert.Equal("TestCam", back.ExifProperties.Make);
                    Assert.Equal(400, back.ExifProperties.ISOSpeed);
                    Assert.Equal(-33.858767, back.ExifProperties.GPSLatitude);
                }
                Assert.Contains(">NoteAdded<", File.ReadAllText(path));

                // Only an .xml path is written or read.
                var txt = Path.Combine(dir, "capture.txt");
                meta.SaveToFile(txt);
                Assert.False(File.Exists(txt));
                File.Copy(path, txt);
                Assert.Null(CaptureMetadata.CreateFromFile(txt));
                // A file that can't be written is no silent success.
                Assert.ThrowsAny<IOException>(() => meta.SaveToFile(Path.Combine(path, "under-a-file.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
