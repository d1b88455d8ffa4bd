/*
 * Drives the plug-in's MI_PutRemoteFile with a ResultBuffer built as AutoCAD would build it, then
 * reads the remote file back with a WebClient to check its content. xUnit makes a new instance for
 * each test, so each test gets its own temporary file name and remote Target. Put wraps every
 * call: it closes any message boxes, checks that the reply is a list holding one text value, and
 * returns that text. The tests show the last argument choosing what happens to an existing file: 0
 * refuses, 1 overwrites, 2 appends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using iutility;
using Xunit;

/// <summary>Runs against the vsftpd server and account that .ci/run sets up on this machine.</summary>
public class FtpTests
{
    private const string Folder = "ftp://127.0.0.1/upload";
    private const string User = "ftptest";
    private const string Password = "ftptest-password";

    private readonly string file = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N") + ".txt");
    private readonly WebClient server = new WebClient { Credentials = new NetworkCredential(User, Password) };

    private string Target => Folder + "/" + Path.GetFileName(file);

    private string ServerCopy => server.DownloadString(Target);

    /// <summary>Calls MI_PutRemoteFile as AutoCAD does; a timer closes the message boxes that Upload shows.</summary>
    private string Put(params object[] arguments)
    {
        // A Windows Forms timer ticks through the message loop, which a modal message box keeps
        // pumping, so Tick can close the box while Upload waits on it; without this the call would
        // block.
        var closer = new Timer { Interval = 300 };
        closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(form => form.Close());
        closer.Start();
        ResultBuffer result = new DLLWraper().MI_PutRemoteFile(new ResultBuffer(arguments
            .Select(value => new TypedValue((int)(value is int ? LispDataType.Int32 : LispDataType.Text), value)).ToArray()));
        // Stops the timer so it cannot close forms belonging to a later test.
        closer.Dispose();
        TypedValue[] values = result.AsArray();
        Assert.Equal(new[] { (int)LispDataType.ListBegin, (int)LispDataType.Text, (int)LispDataType.ListEnd }, values.Select(v => v.TypeCode));
        return (string)values[1].Value;
    }

    [Fact]
    public void UploadsANewFile()
    {
        File.WriteAllText(file, "first\n");

        Assert.EndsWith("File Upload success", Put(file, Folder, User, Password, 0));
        Assert.Equal("first\n", ServerCopy);
    }

    [Theory]
    [InlineData(0, "Error: file already exists", "old\n")]
    [InlineData(1, "File Upload success", "new\n")]
    [InlineData(2, "File Append success", "old\nnew\n")]
    public void TheFlagDecidesWhatHappensToAnExistingFile(int flag, string reply, string content)
    {
        // Seeds the server copy first, so the expected content shows whether the flag kept,
        // replaced or extended it.
        server.UploadString(Target, "old\n");
        File.WriteAllText(file, "new\n");

        Assert.Contains(reply, Put(file, Folder, User, Password, flag));
        Assert.Equal(content, ServerCopy);
    }

    [Fact]
    public void AppendsTheFileBytesUnchanged()
    {
        server.UploadString(Target, "old\n");
        byte[] binary = { 0x89, 0x50, 0x4E, 0x47, 0xFF, 0x00, 0x80 };
        File.WriteAllBytes(file, binary);

        Assert.EndsWith("File Append success", Put(file, Folder, User, Password, 2));
        // Expects the old bytes followed by exactly the local bytes, so any text conversion during
        // the append fails the test.
        Assert.Equal(Encoding.ASCII.GetBytes("old\n").Concat(binary), server.DownloadData(Target));
    }

    [Theory]
    [InlineData("ftp://127.0.0.1/missing", Password, 0, "Error : ftp://127.0.0.1/missing/")]
    [InlineData(Folder, Password, 3, "Error: Invalid arguement, Possible overwrite flag")]
    [InlineData("http://127.0.0.1/upload", Password, 1, "Error: Invalid FTP URL")]
    [InlineData(Folder, "wrong", 1, "Error: ftp connection could not be established")]
    public void RefusesABadArgument(string folder, string password, int flag, string reply)
    {
        File.WriteAllText(file, "text\n");

        // Only the prefix is compared, since a reply can carry more text after it.
        Assert.StartsWith(reply, Put(file, folder, User, password, flag));
    }

    [Fact]
    public void RefusesAMissingArgumentOrFile()
    {
        // Without the fifth argument the reply is the same as for flag 3. The second call reaches
        // the existence check because this test never writes the local file.
        Assert.StartsWith("Error: Invalid arguement, Possible overwrite flag", Put(file, Folder, User, Password));
        Assert.StartsWith("Error: file not exists", Put(file, Folder, User, Password, 1));
    }
}
