/*
 * Tests the DataAccess jobs that work on files, images, dates and phone numbers; none of these
 * tests reads or writes database rows. Each test instance creates its own uniquely named temporary
 * folder and puts its files there. Jpeg encodes a small image built in memory, which the upload
 * tests then decode and check for format and size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using cysavex.Public;
using Xunit;

// The file and local jobs under Mono.
public class FileJobsTests
{
    private readonly DataAccess da = new DataAccess();
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-files-" + Guid.NewGuid().ToString("N"))).FullName;

    private static string Jpeg()
    {
        // An 8 by 6 image lets the size check tell the width from the height.
        using (Bitmap bmp = new Bitmap(8, 6))
        using (MemoryStream ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Jpeg);
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    [Fact]
    public void UploadBase64Img_saves_a_jpeg_data_url()
    {
        string file = Path.Combine(dir, "a.jpg");

        Assert.Equal(file, da.UploadBase64Img("data:image/jpeg;base64," + Jpeg(), file));

        using (Image img = Image.FromFile(file))
        {
            Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            Assert.Equal(new Size(8, 6), img.Size);
        }
    }

    [Fact]
    public void UploadBase64Img_throws_for_another_prefix_or_no_image_and_saves_nothing()
    {
        string file = Path.Combine(dir, "b.jpg");

        // Only the data:image/jpeg;base64, prefix is accepted: a PNG prefix must throw
        // FormatException, and bytes that are not an image must throw ArgumentException. Neither
        // case may leave a file behind.
        Assert.Throws<FormatException>(() => da.UploadBase64Img("data:image/png;base64," + Jpeg(), file));
        Assert.Throws<ArgumentException>(() => da.UploadBase64Img("data:image/jpeg;base64," + Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }), file));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void StreamToFile_writes_the_bytes_and_rewinds_the_stream()
    {
        string file = Path.Combine(dir, "s.bin");
        MemoryStream stream = new MemoryStream(new byte[] { 1, 2, 3, 250 });

        da.StreamToFile(stream, file);

        Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(file));
        // After the write the stream must be back at position 0. A target folder that does not
        // exist must raise an IOException rather than be created.
        Assert.Equal(0, stream.Position);
        Assert.ThrowsAny<IOException>(() => da.StreamToFile(stream, Path.Combine(dir, "missing", "s.bin")));
    }

    [Fact]
    public void file_Delete_removes_a_file_and_ignores_a_missing_one()
    {
        string file = Path.Combine(dir, "d.txt");
        File.WriteAllText(file, "x");

        da.file_Delete(file);
        da.file_Delete(file);

        Assert.False(File.Exists(file));
    }

    [Fact]
    public void DeleteFile_removes_files_older_than_saveDay_in_subfolders_and_keeps_the_rest()
    {
        string sub = Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName;
        string old = Path.Combine(sub, "old.log"), edge = Path.Combine(dir, "edge.log"), fresh = Path.Combine(dir, "new.log");
        foreach (string f in new[] { old, edge, fresh }) File.WriteAllText(f, "x");
        // With saveDay 7, the test expects the 8.5-day-old file in the subfolder to be removed,
        // while the 7.5-day-old and new files stay.
        File.SetLastWriteTime(old, DateTime.Now.AddDays(-8.5));
        File.SetLastWriteTime(edge, DateTime.Now.AddDays(-7.5));

        da.DeleteFile(dir, 7);

        Assert.Equal(new[] { false, true, true }, new[] { File.Exists(old), File.Exists(edge), File.Exists(fresh) });
    }

    /// <summary>
    /// The cases imply working hours of 08:00 to 12:00, 13:30 to 17:30 and 18:30 to 21:30. For
    /// example, 11:50 plus 30 uses 10 minutes before noon and 20 after 13:30, giving 13:50, and
    /// 21:20 plus 20 carries 10 minutes over to 08:10 the next day. Zero minutes returns the start
    /// time unchanged.
    /// </summary>
    [Theory]
    [InlineData("2026-12-14 11:50", 30, "2026-12-14 13:50")]
    [InlineData("2026-12-14 17:00", 30, "2026-12-14 17:30")]
    [InlineData("2026-12-14 07:00", 5, "2026-12-14 08:05")]
    [InlineData("2026-12-14 12:30", 10, "2026-12-14 13:40")]
    [InlineData("2026-12-14 17:45", 10, "2026-12-14 18:40")]
    [InlineData("2026-12-14 21:20", 20, "2026-12-15 08:10")]
    [InlineData("2026-12-14 22:00", 5, "2026-12-15 08:05")]
    [InlineData("2026-12-14 22:00", 0, "2026-12-14 22:00")]
    public void AddWorkMinutes_counts_only_the_three_shifts(string start, int minutes, string end)
    {
        Assert.Equal(DateTime.Parse(end), da.AddWorkMinutes(DateTime.Parse(start), minutes));
    }

    [Fact]
    public void IsHandset_takes_11_digit_mobile_numbers_only()
    {
        // The cases expect an 11-digit number starting with 13 to pass, while a 12 prefix or a
        // 10-digit number fails.
        Assert.True(da.IsHandset("13800000000"));
        Assert.False(da.IsHandset("12800000000"));
        Assert.False(da.IsHandset("1380000000"));
    }
}
