/*
 * Exercises shared helpers: the binary save and read of SKPaintSavable, version parsing and
 * ordering, creation of the spelling dictionary file, case-insensitive literal replacement and
 * SecureString comparison. The tests are independent of each other, and the one that changes
 * XDG_CONFIG_HOME restores it in a finally block so that later tests see the original profile
 * location.
 */
using System;
using System.IO;
using System.Security;
using LorreNor.Common;
using SkiaSharp;
using Xunit;

namespace LorreNor.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SKPaintSavable_RoundTripsThroughSaveAndRead()
        {
            var paint = new SKPaintSavable
            {
                Color = new SKColor(200, 40, 40, 128),
                IsStroke = true,
                StrokeWidth = 3.5f,
                TextSize = 21,
                Typeface = SKTypeface.FromFamilyName("DejaVu Sans")
            };
            // Writing and reading share one stream; rewinding to 0 lets the reader start at the
            // first byte written.
            var stream = new MemoryStream();
            paint.SaveObject(new BinaryWriter(stream));
            stream.Position = 0;
            var read = new SKPaintSavable();
            read.ReadObject(new BinaryReader(stream));

            // The colour goes through HSL, so each channel may move by one.
            Assert.InRange(read.Color.Red, 199, 201);
            Assert.InRange(read.Color.Green, 39, 41);
            Assert.Equal(128, read.Color.Alpha);
            Assert.True(read.IsStroke);
            Assert.Equal(3.5f, read.StrokeWidth);
            Assert.Equal(21, read.TextSize);
            Assert.Equal(paint.Typeface.FamilyName, read.Typeface.FamilyName);
            // Position equal to Length shows that ReadObject consumed exactly the bytes SaveObject
            // wrote, no more and no fewer.
            Assert.Equal(stream.Length, stream.Position);

            // A paint with a shader, as a map's background image makes it, still saves whole.
            paint.Shader = SKShader.CreateColor(SKColors.Blue);
            stream = new MemoryStream();
            paint.SaveObject(new BinaryWriter(stream));
            stream.Position = 0;
            read = new SKPaintSavable();
            read.ReadObject(new BinaryReader(stream));
            Assert.Equal(21, read.TextSize);
            // The same check after the shader is added shows the shader does not leave extra bytes
            // unread.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void JalbeTraVersion_ParsesThreeNumbersAndOrdersByMajorMinorRevision()
        {
            var v = new JalbeTraVersion("1.2.3", "http://localhost/setup.exe");
            Assert.Equal("1.2.3", v.Version);
            Assert.Equal(0, v.CompareTo(new JalbeTraVersion("1.2.3", "")));

            // Only the sign of this first comparison is fixed; later orderings are compared to it,
            // so the test holds for any positive value CompareTo returns. 2.0.0 outranks 1.9.9 on
            // major alone, 1.3.0 outranks 1.2.9 on minor, and 1.2.4 outranks 1.2.3 on revision.
            int majorOrder = new JalbeTraVersion("2.0.0", "").CompareTo(new JalbeTraVersion("1.9.9", ""));
            Assert.True(majorOrder > 0, "a newer version compares greater");
            Assert.Equal(majorOrder, new JalbeTraVersion("1.3.0", "").CompareTo(new JalbeTraVersion("1.2.9", "")));
            Assert.Equal(majorOrder, new JalbeTraVersion("1.2.4", "").CompareTo(v));
            Assert.Equal(-majorOrder, v.CompareTo(new JalbeTraVersion("1.2.4", "")));

            // Two parts, a non-numeric part, or a single number are each rejected with
            // ArgumentException.
            Assert.Throws<System.ArgumentException>(() => new JalbeTraVersion("1.2", ""));
            Assert.Throws<System.ArgumentException>(() => new JalbeTraVersion("1.2.x", ""));
            Assert.Throws<System.ArgumentException>(() => new JalbeTraVersion("123", ""));
        }

        [Fact]
        public void SpellingDictionaryFile_IsCreatedOnAFreshProfile()
        {
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string appData = TestSupport.NewTempDirectory();
            // On Linux, .NET resolves ApplicationData from XDG_CONFIG_HOME, so pointing it at an
            // empty directory gives a fresh profile; the next assertion confirms the redirect took
            // effect.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                Assert.Equal(appData, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                // Reading the property alone is enough for the file to exist afterwards.
                Assert.True(File.Exists(DataStorage.SpellingDictionaryFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        [Fact]
        public void ReplaceCaseInsensitiveFind_MatchesAnyCaseAndKeepsDollarsLiteral()
        {
            // "$1" stays literal text rather than a group reference, and both "Cat" and "cAT"
            // match the lower-case search.
            Assert.Equal("a $1 b $1", "a Cat b cAT".ReplaceCaseInsensitiveFind("cat", "$1"));
            Assert.Equal("1+1=2", "1+1=x".ReplaceCaseInsensitiveFind("X", "2"));
        }

        [Fact]
        public void IsEqualTo_ComparesSecureStringContents()
        {
            // The same text matches; a case change in the last character or one extra character
            // does not.
            Assert.True(Secure("secret").IsEqualTo(Secure("secret")));
            Assert.False(Secure("secret").IsEqualTo(Secure("secreT")));
            Assert.False(Secure("secret").IsEqualTo(Secure("secrets")));
        }

        /// <summary>
        /// Internal so that the saving tests can build passwords with it too.
        /// </summary>
        internal static SecureString Secure(string text)
        {
            var s = new SecureString();
            foreach (var c in text)
                s.AppendChar(c);
            return s;
        }
    }
}
