/*
 * Holds application-wide state and helpers: directory paths built from the application base and
 * temp folders, server-supplied URLs and JSON objects, fonts, and a MediaPlayer. It also wraps INI
 * files, the registry, a colon-separated config file, MD5 hashing, AES decryption, localisation
 * and message boxes. SendRequestAsync reads ApiUrl and Credentials, so both must be set before it
 * is called. It never throws and always returns JSON: either the server's body or a local envelope
 * built by GetResponse. Translate depends on Translations and CurrentLanguage being filled in
 * first.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using Microsoft.Web.WebView2.Core;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Resources;

namespace MediaHelpers
{
    internal class AppHelper
    {
        public static readonly string UserAgent = StringTable.Resource245();

        public static readonly string UserConfigKeyPath = StringTable.Resource49();

        public static readonly string BaseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Relies on BaseDirectory being set above it, since static initializers run in textual
        /// order. The later paths are built under this directory, and UpdateStagingDirectory under
        /// TempDirectory, in the same way.
        /// </summary>
        public static readonly string DataDirectory = System.IO.Path.Combine(BaseDirectory, StringTable.Resource1(), StringTable.Resource2());

        public static readonly string TempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringTable.Resource246());

        public static readonly string UpdateStagingDirectory = System.IO.Path.Combine(TempDirectory, StringTable.Resource247());

        public static readonly string ResourcesDirectory = System.IO.Path.Combine(DataDirectory, StringTable.Resource87());

        public static readonly string ResourceFilePath = System.IO.Path.Combine(ResourcesDirectory, StringTable.Resource248());

        public static readonly string ReleaseChannel = StringTable.Resource249();

        public static readonly string LogDirectory = System.IO.Path.Combine(DataDirectory, StringTable.Resource250());



        public static FontFamily PrimaryFont;

        public static FontFamily SecondaryFont;

        public static string CurrentLanguage = StringTable.Resource150();

        /// <summary>
        /// Unlike the readonly paths above, this and BackupFilePath are plain fields and can be
        /// reassigned at runtime.
        /// </summary>
        public static string ConfigFilePath = System.IO.Path.Combine(DataDirectory, StringTable.Resource251(), StringTable.Resource252());

        public static string BackupFilePath = System.IO.Path.Combine(DataDirectory, StringTable.Resource251(), StringTable.Resource253());

        /// <summary>
        /// When this is null or not an absolute URI, SendRequestAsync returns an error envelope
        /// without sending anything.
        /// </summary>
        public static string ApiUrl;

        public static string PatchesUrl;

        public static string CrcUrl;

        public static string NewsUrl;

        /// <summary>
        /// Only one player is shared, so each PlaySound call replaces whatever sound is playing.
        /// </summary>
        private static MediaPlayer music = new MediaPlayer();

        /// <summary>
        /// Credentials supplies the bearer value for SendRequestAsync and ApiClient.
        /// </summary>
        public static JObject ServerConfig, RegisterReply, Credentials, Translations, Captions, ProfileConfig;

        public static JArray Banners;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DeleteFile(string name);

        /// <summary>
        /// Returns uint.MaxValue when the path does not exist, which RemoveZoneIdentifiers uses as
        /// its existence test.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFileAttributes(string lpFileName);

        /// <summary>
        /// Follows up to five redirects on its own before giving up.
        /// </summary>
        private static readonly HttpClientHandler handler = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 5
        };
        /// <summary>
        /// This client is shared by every SendRequestAsync call. It leaves its default headers
        /// alone and sets headers on each request message instead, so concurrent requests do not
        /// overwrite each other's headers.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Any value other than the two known strings falls back to PrimaryFont. The result is null
        /// if the fonts have not been loaded.
        /// </summary>
        public static FontFamily GetFontFamily(string value) {
            if (value == StringTable.Resource155())
            {
                return PrimaryFont;
            }
            else if (value == StringTable.Resource46())
            {
                return SecondaryFont;
            }
            else
            {
                return PrimaryFont;
            }
        }

        /// <summary>
        /// A language that is present but lacks the key returns tl unchanged. A null Translations
        /// or a missing language makes indexing a null token throw, and the method returns the
        /// fixed table string instead.
        /// </summary>
        public static string Translate(string tl)
        {
            try
            {
                if ((string)Translations[CurrentLanguage][tl] != null)
                {
                    return (string)Translations[CurrentLanguage][tl];
                }
                else
                {
                    return tl;
                }
            }
            catch
            {
                return StringTable.Resource223();
            }
        }

        /// <summary>
        /// Only the three known type strings produce a dialog. Any other value shows nothing.
        /// </summary>
        public static void ShowMessage(string errorType, string errorText)
        {
            if (errorType == StringTable.Resource224())
            {
                MessageBox.Show(errorText, StringTable.Resource225(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (errorType == StringTable.Resource226())
            {
                MessageBox.Show(errorText, StringTable.Resource225(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (errorType == StringTable.Resource61())
            {
                MessageBox.Show(errorText, StringTable.Resource225(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Decrypts Base64 AES-CBC text. The 256-bit key is derived from the passphrase by
        /// PasswordDeriveBytes with no salt, and the IV comes from a fixed table string. Bad Base64
        /// throws FormatException, and a wrong key usually fails the padding check with
        /// CryptographicException.
        /// </summary>
        public static string DecryptString(string textToDecrypt, string key)
        {
            byte[] iv = Encoding.ASCII.GetBytes(StringTable.Resource227());
            byte[] DataToDecrypt = Convert.FromBase64String(textToDecrypt);

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, null);
            byte[] keyBytes = pdb.GetBytes(32); // 256 bit key

            RijndaelManaged decryptor = new RijndaelManaged { Mode = CipherMode.CBC };
            ICryptoTransform ctDecrypt = decryptor.CreateDecryptor(keyBytes, iv);

            // Plaintext is never longer than the ciphertext once padding is removed. For example,
            // 32 ciphertext bytes decrypt to between 16 and 31 bytes, so this buffer is always
            // large enough.
            byte[] cipher = new byte[DataToDecrypt.Length];

            using (MemoryStream ms = new MemoryStream(DataToDecrypt))
            using (CryptoStream cs = new CryptoStream(ms, ctDecrypt, CryptoStreamMode.Read))
            {
                int bytesRead = 0, read;
                // CryptoStream.Read may return fewer bytes than asked for, so reading continues
                // until it returns 0.
                while ((read = cs.Read(cipher, bytesRead, cipher.Length - bytesRead)) > 0)
                    bytesRead += read;
                return Encoding.UTF8.GetString(cipher, 0, bytesRead);
            }
        }

        public static void CopyDirectory(string sourcePath, string targetPath, bool recursive = true) { 
            var directories = new DirectoryInfo(sourcePath);
            if (!directories.Exists)
                throw new DirectoryNotFoundException(StringTable.Resource228() + directories.FullName);
            // Subdirectories are listed before the target is created, so a target inside the
            // source that does not exist yet is not copied into itself.
            var childs = directories.GetDirectories();

            Directory.CreateDirectory(targetPath);

            foreach (var file in directories.GetFiles())
            {
                var targetFilePath = Path.Combine(targetPath, file.Name);
                // CopyTo does not overwrite, so a file with the same name already in the target
                // throws IOException and stops the copy.
                file.CopyTo(targetFilePath);
            }

            if(recursive)
            {
                foreach (var child in childs)
                {
                    var newDestinationDir = Path.Combine(targetPath, child.Name);
                    CopyDirectory(child.FullName, newDestinationDir, recursive);
                }
            }
        }

        public static string ReadAllText(string path) {
            StreamReader file = File.OpenText(path);
            string text = file.ReadToEnd();
            file.Close();
            return text;
        }

        /// <summary>
        /// Registry.GetValue returns null when the key does not exist and def when the value name
        /// is missing, so both cases return def. The default def is the literal text "null", not a
        /// null reference.
        /// </summary>
        public static string ReadRegistryValue(string hkeyPath, string key, string def = "null")
        {
            try
            {   
                if(Registry.GetValue(hkeyPath, key, def) != null)
                {   
                    return Registry.GetValue(hkeyPath, key, def).ToString();
                }
                else
                {
                    return def;
                }
            }
            catch
            {
                return def;
            }
        }

        public static string ReadUserRegistryValue(string key, string def = "null")
        {
            try
            {
                // OpenSubKey returns null for a missing subkey, and the resulting exception is
                // caught so def is returned.
                using (RegistryKey config = Registry.CurrentUser.OpenSubKey(StringTable.Resource216()))
                    return config.GetValue(key, def).ToString();
            }
            catch
            {
                return def;
            }
        }

        /// <summary>
        /// The hex is left in uppercase, and VerifyFileHash compares it case-sensitively, so
        /// expected hashes must be uppercase as well.
        /// </summary>
        public static string ComputeFileHash(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace(StringTable.Resource229(), string.Empty);
                }
            }
        }

        public static bool VerifyFileHash(string relativePath, string value)
        {
            // The path is joined by plain concatenation rather than Path.Combine, so relativePath
            // must fit directly after the table string.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + StringTable.Resource230() + relativePath;

            if (File.Exists(filePath))
            {
                string md5 = ComputeFileHash(filePath);
                if (md5 == value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A new Regex is built on every call, and a null email throws ArgumentNullException.
        /// </summary>
        public static bool IsValidEmail(string email) {
            Regex emailRx = new Regex(StringTable.Resource231(), RegexOptions.IgnoreCase);
            return emailRx.IsMatch(email);
        }

        public static string GenerateRandomString(int length)
        {
            Random r = new Random();
            // Repeats the alphabet length times and takes one random character from each copy. A
            // length of 0 gives an empty string, and a negative length throws from
            // Enumerable.Repeat.
            return new string(Enumerable.Repeat(StringTable.Resource232() , length).Select(i => i[r.Next(i.Length)]).ToArray());
        }

        public static string ReadIniValue(string Section, string Key, string Value, string path, bool splt = false)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    // Values longer than this 2048-character buffer are cut off.
                    StringBuilder stringBuilder = new StringBuilder(2048);
                    GetPrivateProfileString(Section, Key, Value, stringBuilder, stringBuilder.Capacity, path);
                    if(stringBuilder != null)
                    {
                        if (splt)
                        {
                            // Keeps only the text before the first ';', trimmed, so "abc ; note"
                            // becomes "abc".
                            return stringBuilder.ToString().Split(';')[0].Trim();
                        }
                        else
                        {
                            return stringBuilder.ToString();
                        }
                    }
                    else
                    {
                        return Value;
                    }
                }
                else
                {
                    // A missing file returns the caller's default without calling the Win32
                    // function.
                    return Value;
                }
            }
            catch (Exception)
            {
                return Value;
            }
        }

        public static void WriteIniValue(string Section, string Key, object Value, string path)
        {
            try
            {
                // Any exception, including a null Value, is swallowed, so writes are best-effort.
                WritePrivateProfileString(Section, Key, Value.ToString(), path);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Sends message in a request header, with language Base64-encoded in a second header so
        /// that non-ASCII text can travel in it. The body is a fixed string. Every failure path is
        /// converted into a GetResponse envelope instead of being thrown.
        /// </summary>
        public static async Task<string> SendRequestAsync(string message, string language = null)
             {
            string response;
            try
            {
                if (!Uri.IsWellFormedUriString(ApiUrl, UriKind.Absolute))
                {
                    response = GetResponse(StringTable.Resource347());
                    return response;
                }

                var request = new HttpRequestMessage(HttpMethod.Post, ApiUrl);
                request.Headers.UserAgent.ParseAdd(UserAgent);
                // A null Credentials makes this throw, and the outer catch turns that into an
                // envelope.
                request.Headers.Authorization = new AuthenticationHeaderValue(StringTable.Resource348(), (string)Credentials[StringTable.Resource273()]);
                request.Headers.Add(StringTable.Resource349(), message);

                if (!string.IsNullOrWhiteSpace(language))
                {
                    request.Headers.Add(StringTable.Resource350(), EncodeBase64(language));
                }

                request.Content = new StringContent(StringTable.Resource351(), Encoding.UTF8, StringTable.Resource352());

                try
                {
                    var res = await _httpClient.SendAsync(request);

                    if (!res.IsSuccessStatusCode)
                    {
                        response = await ParseHttpError(res);
                        return response;
                    }

                    string responseContent = await res.Content.ReadAsStringAsync();

                    if (string.IsNullOrWhiteSpace(responseContent))
                    {
                        response = GetResponse(StringTable.Resource353());
                        return response;
                    }

                    try
                    {
                        // JObject.Parse also rejects a JSON array, so only object bodies are
                        // passed through. The parsed value is not kept.
                        JObject.Parse(responseContent);
                    }
                    catch (JsonException)
                    {
                        response = GetResponse(StringTable.Resource354());
                        return response;
                    }

                    return responseContent;
                }
                catch (HttpRequestException ex)
                {
                    response = GetResponse($"{StringTable.Resource355()}{ex.Message}");
                    return response;
                }
                catch (TaskCanceledException)
                {
                    // This is reached when the 10-second timeout of the shared client expires.
                    response = GetResponse(StringTable.Resource356());
                    return response;
                }
                catch (Exception ex)
                {
                    response = GetResponse($"{StringTable.Resource357()}{ex.Message}");
                    return response;
                }
            }
            catch (Exception ex)
            {
                response = GetResponse($"{StringTable.Resource358()}{ex.Message}");
                return response;
            }
        }

        /// <summary>
        /// Maps common status codes to fixed messages. Any other code, such as 429, uses a format
        /// string filled with the number and reason phrase. The result is wrapped as an envelope.
        /// </summary>
        private static async Task<string> ParseHttpError(HttpResponseMessage response)
        {
            int code = (int)response.StatusCode;

            string errorMessage;
            switch (code)
            {
                case 400: errorMessage = StringTable.Resource339(); break;
                case 401: errorMessage = StringTable.Resource340(); break;
                case 403: errorMessage = StringTable.Resource341(); break;
                case 404: errorMessage = StringTable.Resource342(); break;
                case 500: errorMessage = StringTable.Resource343(); break;
                case 502: errorMessage = StringTable.Resource344(); break;
                case 503: errorMessage = StringTable.Resource345(); break;
                default: errorMessage = string.Format(StringTable.Resource346(), code, response.ReasonPhrase); break;
            }

            string jsonResponse = await response.Content.ReadAsStringAsync();
            return GetResponse(errorMessage);
        }

        /// <summary>
        /// The envelope holds two flags, false and true, and puts the text under the same key that
        /// ApiClient reads server error messages from. Callers can therefore read local failures
        /// the same way as server replies.
        /// </summary>
        private static string GetResponse(string result)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                [StringTable.Resource233()] = false,
                [StringTable.Resource234()] = true,
                [StringTable.Resource235()] = result
            });
        }

        public static bool IsProcessRunning(string path)
        {
            // Matches processes by file name without extension first, then compares full paths
            // ignoring case.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)))
            {
                try
                {
                    if (string.Equals(process.MainModule.FileName, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        public static void PlaySound(string MusicFilename)
        {
            // A null filename or the table's empty value plays nothing.
            if(MusicFilename != null && MusicFilename != StringTable.Resource36())
            { 
                string mscfile = Path.Combine(DataDirectory, StringTable.Resource78(), MusicFilename);

                try
                {
                    if (File.Exists(mscfile))
                    {
                        music.Open(new Uri(mscfile));
                        music.Volume = 0.9;
                        music.Play();
                    }
                    else
                    {
                        // A missing file goes to the same catch, so the user sees a message box
                        // instead of an exception.
                        throw new Exception(string.Format(Translate(StringTable.Resource236()), mscfile));
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage(StringTable.Resource61(), StringTable.Resource237() + ex.Message);
                }
            }
        }

        /// <summary>
        /// Encodes UTF-8 bytes, so "é" (bytes C3 A9) becomes "w6k=".
        /// </summary>
        public static string EncodeBase64(string text)
        {
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reads the file again on every call. Each line is split at its first colon only, so
        /// "port: a:b" gives key "port" and value "a:b". Lines without a colon are skipped, and a
        /// later duplicate key wins.
        /// </summary>
        public static string GetConfigValue(string Key, string def)
        {
            string filePath = Path.Combine(BaseDirectory, StringTable.Resource238());
            Dictionary<string, string> entries = new Dictionary<string, string>();
            
            if (File.Exists(filePath))
            {
                foreach (var line in File.ReadAllLines(filePath))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        var parts = line.Split(new[] { ':' }, 2);
                        if (parts.Length == 2)
                        {
                            string keyFromFile = parts[0].Trim();
                            string valueFromFile = parts[1].Trim();
                            entries[keyFromFile] = valueFromFile;
                        }
                    }
                }

                if (entries.TryGetValue(Key, out string value))
                {
                    return value;
                }
            }

            return def;
        }

        /// <summary>
        /// Rewrites the first line whose key matches, or appends a new line, and keeps every other
        /// line unchanged. The file is created if it does not exist. The key and value are joined
        /// with a table string, so GetConfigValue only finds the entry again if that string
        /// contains a colon.
        /// </summary>
        public static void SetConfigValue(string Key, string value)
        {
            string filePath = Path.Combine(BaseDirectory, StringTable.Resource238());

            List<string> lines = File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
            bool keyFound = false;

            for (int i = 0; i < lines.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(lines[i]))
                {
                    var parts = lines[i].Split(new[] { ':' }, 2);
                    if (parts.Length == 2 && parts[0].Trim() == Key)
                    {
                        lines[i] = Key + StringTable.Resource239() + value;
                        keyFound = true;
                        break;
                    }
                }
            }

            if (!keyFound)
            {
                lines.Add(Key + StringTable.Resource240() + value);
            }

            File.WriteAllLines(filePath, lines);
        }

        public static bool IsWebView2Installed()
        {
            try
            {
                // When no WebView2 runtime is present this throws, and the method reports false.
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString(null);
                return !string.IsNullOrEmpty(version);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Searches the folder tree recursively. For files with either of two lowercase extensions,
        /// it deletes the file's companion path formed with the table suffix, but only when
        /// GetFileAttributes shows that path exists. Errors are swallowed per file so that one
        /// failure does not stop the rest, and a missing folder returns at once.
        /// </summary>
        public static void RemoveZoneIdentifiers(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            var files = Directory.GetFiles(folderPath, StringTable.Resource241(), SearchOption.AllDirectories);

            foreach (var file in files)
            {
                try
                {
                    // The extension is lowercased before the comparison, so the table values must
                    // be lowercase to match anything.
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == StringTable.Resource242() || ext == StringTable.Resource243())
                    {
                        if (GetFileAttributes($"{file}{StringTable.Resource244()}") != uint.MaxValue)
                        {
                            DeleteFile($"{file}{StringTable.Resource244()}");
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
