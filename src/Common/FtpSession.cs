/*
 * Downloads files from an FTP server over one control connection, signing in when first needed and
 * opening a separate data connection for each transfer. Every public operation except QuitAsync
 * starts with LoginAsync, which connects, reads the greeting, sends the user and password, runs
 * one more setup command and marks the session signed in; later calls reuse that connection.
 * Commands go out one line at a time through SendCommandAsync, and each is matched with the next
 * reply parsed by ReadReplyAsync, so calls on one session must be awaited one after another.
 * Remote names are built relative to the root path given to the constructor. QuitAsync and Dispose
 * end the session; after Dispose, LoginAsync and every operation that calls it throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Support;

namespace Common
{
    internal sealed class FtpSession : IDisposable
    {
        private readonly string _host;
        private readonly int _port;
        private readonly string _user;
        private readonly string _pass;
        private readonly string _rootPath;
        /// <summary>
        /// Text encoding for the control connection only; file bytes on the data connection are
        /// copied raw.
        /// </summary>
        private readonly Encoding _encoding = Encoding.ASCII;
        private TcpClient _client;
        private NetworkStream _stream;
        private StreamReader _reader;
        private StreamWriter _writer;
        private bool _isDisposed;
        /// <summary>
        /// Set only after the whole sign-in sequence succeeds, so a failure partway leaves it false
        /// and the next LoginAsync reconnects.
        /// </summary>
        private bool _isSignedIn;

        /// <summary>
        /// Null strings become empty, a port of zero or less falls back to 21, and the root path is
        /// normalized once here so each remote path can simply be prefixed with it.
        /// </summary>
        public FtpSession(string host, int port, string user, string pass, string rootPath)
        {
            _host = host ?? string.Empty;
            _port = port > 0 ? port : 21;
            _user = user ?? string.Empty;
            _pass = pass ?? string.Empty;
            _rootPath = NormalizeFtpName(rootPath);
        }

        public async Task LoginAsync()
        {
            ThrowIfDisposed();

            // Every public operation calls this first. A live, signed-in connection skips the whole
            // sign-in, so repeat calls are cheap. One whose sign-in failed is dropped and made anew.
            if (!_isSignedIn || _client == null || !_client.Connected)
            {
                // Cleared before reconnecting so that an exception anywhere below leaves the
                // session marked as not signed in.
                _isSignedIn = false;
                _client?.Close();
                _client = new TcpClient();
                await _client.ConnectAsync(_host, _port);
                _stream = _client.GetStream();
                // Reader and writer are created with leaveOpen set, so disposing them does not
                // close the network stream; Dispose closes it separately.
                _reader = new StreamReader(_stream, _encoding, false, 1024, true);
                _writer = new StreamWriter(_stream, _encoding, 1024, true)
                {
                    NewLine = StringTable.Text270(),
                    AutoFlush = true
                };

                // The server sends a greeting before any command; it must be consumed here or it
                // would be taken as the reply to the user command.
                var response = await ReadReplyAsync();
                EnsurePositiveCompletion(response);

                response = await SendCommandAsync(StringTable.Text271() + _user);
                EnsureCommand(response, 230, 331);

                // A 230 to the user command needs no password.
                if (response.Code == 331)
                    response = await SendCommandAsync(StringTable.Text272() + _pass);
                // Only 230 counts as a successful sign-in. Any other code is reported as a
                // sign-in failure.
                if (response.Code != 230)
                {
                    throw new Exception(Bootstrapper.GetLocalizedText(StringTable.Text090()));
                }

                response = await SendCommandAsync(StringTable.Text273());
                EnsurePositiveCompletion(response);
                _isSignedIn = true;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the server does not answer 213 or the reply has no
        /// parsable size. For the reply text "213 1048576" the split gives "213" and "1048576", and
        /// the second token parses to 1048576.
        /// </summary>
        public async Task<long?> GetFileSizeAsync(string remoteRelativePath)
        {
            await LoginAsync();

            var remotePath = NormalizeRemotePath(remoteRelativePath);
            var response = await SendCommandAsync(StringTable.Text274() + remotePath);
            if (response.Code != 213)
            {
                return null;
            }

            var parts = response.Message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return null;
            }

            return long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size)
                ? (long?)size
                : null;
        }

        /// <summary>
        /// The data connection is opened before the retrieve command is sent, the command must get
        /// a 1xx reply, the bytes are read until the server closes the data stream, and only then
        /// is the final reply read on the control connection. The local file is created or
        /// truncated.
        /// </summary>
        public async Task DownloadFileAsync(string remoteRelativePath, string localFilePath, long? expectedSize, Func<long, long, Task> progressCallback)
        {
            await LoginAsync();

            var dataClient = await OpenPassiveConnectionAsync();
            var remotePath = NormalizeRemotePath(remoteRelativePath);
            FtpReply response;
            try
            {
                response = await SendCommandAsync(StringTable.Text269() + remotePath);
                EnsurePositivePreliminary(response);
            }
            catch
            {
                // A rejected transfer leaves the data connection unused; it is closed here.
                dataClient.Close();
                throw;
            }

            // The data client is disposed before the final reply is read below.
            using (dataClient)
            {
                using (var dataStream = dataClient.GetStream())
                {
                    using (var fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                    {
                        byte[] buffer = new byte[81920];
                        long transferred = 0;
                        int read;
                        while ((read = await dataStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            transferred += read;

                            // Progress is reported only with a known positive size and a callback;
                            // with 4096 bytes expected and two 2048-byte reads, the callback gets
                            // (2048, 4096) and then (4096, 4096).
                            if (expectedSize.HasValue && expectedSize.Value > 0 && progressCallback != null)
                            {
                                await progressCallback(transferred, expectedSize.Value);
                            }
                        }
                    }
                }
            }

            response = await ReadReplyAsync();
            EnsurePositiveCompletion(response);
        }

        /// <summary>
        /// Does nothing on a disposed or never-connected session; otherwise the session is always
        /// disposed afterwards, even when the quit command fails.
        /// </summary>
        public async Task QuitAsync()
        {
            if (_isDisposed || _client == null)
            {
                return;
            }

            try
            {
                if (_client.Connected)
                {
                    _ = await SendCommandAsync(StringTable.Text277());
                }
            }
            catch
            {
                // The server may already have closed the connection; a failed quit is not the player's concern.
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// Expects six comma-separated numbers inside the first parentheses of the reply: four form
        /// the host and the last two the port as high times 256 plus low. For "(10,0,0,5,19,136)"
        /// the port is 19 * 256 + 136 = 5000.
        /// </summary>
        private async Task<TcpClient> OpenPassiveConnectionAsync()
        {
            var response = await SendCommandAsync(StringTable.Text275());
            EnsurePositiveCompletion(response);

            int start = response.Message.IndexOf('(');
            int end = response.Message.IndexOf(')');
            // Also rejects a reply whose closing parenthesis comes before the opening one.
            if (start < 0 || end <= start)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), response.Message));
            }

            var segmentText = response.Message.Substring(start + 1, end - start - 1);
            var chunks = segmentText.Split(new[] { ',' });
            if (chunks.Length != 6)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), response.Message));
            }

            var dataHost = string.Join(StringTable.Text276(), new[] { chunks[0], chunks[1], chunks[2], chunks[3] });
            var dataPort = (int.Parse(chunks[4], CultureInfo.InvariantCulture) * 256)
                + int.Parse(chunks[5], CultureInfo.InvariantCulture);
            var dataClient = new TcpClient();
            await dataClient.ConnectAsync(dataHost, dataPort);
            return dataClient;
        }

        /// <summary>
        /// Passes if the reply code equals any of the listed codes; any other code throws with the
        /// reply text.
        /// </summary>
        private static void EnsureCommand(FtpReply response, params int[] validCodes)
        {
            foreach (var code in validCodes)
            {
                if (response.Code == code)
                {
                    return;
                }
            }

            throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), response.Message));
        }

        /// <summary>
        /// Accepts only 2xx codes. A 530 is reported with the sign-in failure text; every other
        /// code gets the generic error holding the reply text.
        /// </summary>
        private void EnsurePositiveCompletion(FtpReply response)
        {
            if (response.Code >= 200 && response.Code < 300)
            {
                return;
            }

            if (response.Code == 530)
            {
                throw new Exception(Bootstrapper.GetLocalizedText(StringTable.Text090()));
            }

            throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), response.Message));
        }

        /// <summary>
        /// Same checks as EnsurePositiveCompletion, but accepts only 1xx codes, which a transfer
        /// command returns before the data flows.
        /// </summary>
        private void EnsurePositivePreliminary(FtpReply response)
        {
            if (response.Code >= 100 && response.Code < 200)
            {
                return;
            }

            if (response.Code == 530)
            {
                throw new Exception(Bootstrapper.GetLocalizedText(StringTable.Text090()));
            }

            throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), response.Message));
        }

        /// <summary>
        /// AutoFlush sends the line at once, and the reply read right after is taken as the answer
        /// to this command.
        /// </summary>
        private async Task<FtpReply> SendCommandAsync(string command)
        {
            await _writer.WriteLineAsync(command);
            return await ReadReplyAsync();
        }

        /// <summary>
        /// Reads one reply, taking its code from the first three characters. When the fourth
        /// character is a hyphen the reply spans several lines, and lines are read until one starts
        /// with the code followed by the terminator text, or the stream ends. The returned message
        /// keeps the full text, code included, with lines joined by newlines.
        /// </summary>
        private async Task<FtpReply> ReadReplyAsync()
        {
            var firstLine = await _reader.ReadLineAsync();
            // A missing, blank or shorter-than-three-character first line is treated as a broken
            // reply.
            if (string.IsNullOrWhiteSpace(firstLine) || firstLine.Length < 3)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), StringTable.Text278()));
            }

            var codeText = firstLine.Substring(0, 3);
            if (!int.TryParse(codeText, out var code))
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText(StringTable.Text091()), firstLine));
            }

            var builder = new StringBuilder();
            builder.Append(firstLine);
            if (firstLine.Length > 3 && firstLine[3] == '-')
            {
                var terminator = codeText + StringTable.Text279();
                while (true)
                {
                    var line = await _reader.ReadLineAsync();
                    if (line == null)
                    {
                        break;
                    }

                    builder.AppendLine();
                    builder.Append(line);
                    if (line.StartsWith(terminator, StringComparison.Ordinal))
                    {
                        break;
                    }
                }
            }

            return new FtpReply(code, builder.ToString());
        }

        /// <summary>
        /// Prefixes the normalized relative path with the root path when one is set; the combined
        /// text goes through NormalizeFtpName again.
        /// </summary>
        private string NormalizeRemotePath(string path)
        {
            var normalized = NormalizeFtpName(path);
            return NormalizeFtpName(string.IsNullOrWhiteSpace(_rootPath) ? normalized : _rootPath + StringTable.Text088() + normalized);
        }

        /// <summary>
        /// Turns backslashes into forward slashes and drops empty segments, so leading, trailing
        /// and doubled slashes vanish; "\\maps\\\\x.bin/" yields the segments "maps" and "x.bin",
        /// which are joined with the separator text. Null or whitespace gives an empty string.
        /// </summary>
        private static string NormalizeFtpName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            return string.Join(
                StringTable.Text088(),
                path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Only LoginAsync calls this; the other public operations get the check because they sign
        /// in first.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(StringTable.Text168());
            }
        }

        /// <summary>
        /// Safe to call more than once. Each resource is closed in its own try block so that one
        /// failure does not keep the rest from being released, and the fields are cleared
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            try
            {
                _writer?.Dispose();
            }
            catch
            {
            }

            try
            {
                _reader?.Dispose();
            }
            catch
            {
            }

            try
            {
                _stream?.Dispose();
            }
            catch
            {
            }

            try
            {
                _client?.Close();
            }
            catch
            {
            }

            _writer = null;
            _reader = null;
            _stream = null;
            _client = null;
        }

        /// <summary>
        /// An immutable reply: the numeric code and the full reply text, which is never null.
        /// </summary>
        private sealed class FtpReply
        {
            private readonly int _code;
            private readonly string _message;

            public int Code
            {
                get { return _code; }
            }

            public string Message
            {
                get { return _message; }
            }

            public FtpReply(int code, string message)
            {
                _code = code;
                _message = message ?? string.Empty;
            }
        }
    }
}
