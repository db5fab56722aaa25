/*
 * Produces FTP listing replies for LIST, NLST, MLSD and MLST, either by reading a local directory
 * (BuildListing) or from a flat list of entry fields (BuildListingFromEntries). Both treat a
 * wildcard in the last path segment as a name mask for LIST and MLSD, build MLST as a 250
 * multi-line reply, and lay LIST out in ls-style columns sized to the longest owner and group
 * values. GetPhysicalPath maps a virtual path under a root onto disk and refuses results outside
 * that root; NormalizePath resolves . and .. in relative paths; the other helpers set times, find
 * free names and format permission digits.
 */
using System;
using System.Globalization;
using Core;

namespace Ibe200.Database {
    internal class ListingBuilder {
        /// <summary>
        /// One day in milliseconds; LIST uses it to decide whether a date counts as recent.
        /// </summary>
        public const long MillisPerDay = 86400000L;
        public const long MillisPerThirtyDays = 30*MillisPerDay;

        /// <summary>
        /// Results come back through one-element arrays: listing[0] on success, or errorCode[0] and
        /// errorMessage[0] with code 303 when the directory is missing, or is a file for any
        /// command but MLST. An unknown command on an existing directory leaves all three
        /// untouched.
        /// </summary>
        public static void BuildListing(string directory, string path, string command, string lineEnding,
                string[] listing, FileEntry entry, int recentDays, int[]
                errorCode, string[] errorMessage) {
            int slash = path.LastIndexOf("/", StringComparison.Ordinal);
            string mask = "";
            if (slash >= 0) {
                if (command.Equals("LIST") || command.Equals("MLSD")) {
                    string
                        parentPath = StringUtil.Substring(path, 0, slash),
                        parentDirectory = StringUtil.Substring(directory, 0, directory.Length - (path.Length - parentPath.Length)),
                        lastPart = StringUtil.SubstringFrom(path, slash + 1);
                    // && binds tighter than ||, so the segment is a mask when it has * or ?, or a
                    // [ followed later by a ].
                    if (lastPart.Contains("*") || lastPart.Contains("?") ||
                            lastPart.IndexOf("[", StringComparison.Ordinal) >= 0 &&
                            lastPart.IndexOf("]", StringComparison.Ordinal) > lastPart.IndexOf("[", StringComparison.Ordinal)) {
                        FilePath target = new FilePath(directory), parent = new FilePath(parentDirectory);
                        // The mask is used only when the literal name does not exist but its
                        // parent does, so an existing entry whose name holds wildcard characters
                        // is listed as itself.
                        if (!target.Exists() && parent.Exists()) {
                            directory = parentDirectory;
                            path = parentPath;
                            mask = lastPart;
                            if (directory.Length == 0) {
                                directory = "/";
                            }
                            if (path.Length == 0) {
                                path = "/";
                            }
                        }
                    }
                }
            }
            FilePath dir = new FilePath(directory);
            if (!dir.Exists()) {
                errorCode[0] = 303;
                errorMessage[0] = "The directory \"" + directory + "\" does not exist.";
                return;
            }
            if (dir.IsFile() && !command.Equals("MLST")) {
                errorCode[0] = 303;
                errorMessage[0] = "The \"" + directory + "\" is a file, not a directory.";
                return;
            }
            TextBuilder builder = new TextBuilder();
            // MLST describes the target itself, file or directory, with type, size for files, and
            // modify as yyyyMMddHHmmss.
            if (command.Equals("MLST")) {
                DateStamper stamp = new DateStamper(dir.LastModified());
                string modified = stamp.Format("yyyyMMddHHmmss");
                builder.Append("250-Listing " + path + lineEnding);
                if (dir.IsDirectory()) {
                    builder.Append(" type=dir;modify=" + modified + "; " + path + lineEnding);
                } else {
                    builder.Append(" type=file;size=" + dir.Length + ";modify=" + modified + "; " + path + lineEnding);
                }
                builder.Append("250 End");
                listing[0] = builder.GetString();
                return;
            }
            FilePath[] files = dir.ListFiles();
            // NLST gives bare names, one per line, and ignores the mask.
            if (command.Equals("NLST")) {
                for (int i = 0; i < files.Length; i++) {
                    builder.Append(files[i].GetName());
                    builder.Append(lineEnding);
                }
                listing[0] = builder.GetString();
                return;
            }
            if (command.Equals("MLSD")) {
                for (int i = 0; i < files.Length; i++) {
                    if (mask.Length <= 0 || FileMaskMatcher.Matches(files[i].GetName(), mask)) {
                        builder.Append("type=");
                        if (files[i].IsFile()) {
                            builder.Append("file;");
                            builder.Append("size=" + files[i].Length + ";");
                        } else {
                            builder.Append("dir;");
                        }
                        builder.Append("modify=");
                        DateStamper stamp = new DateStamper(files[i].LastModified());
                        builder.Append(stamp.Format("yyyyMMddHHmmss"));
                        builder.Append("; " + files[i].GetName());
                        builder.Append(lineEnding);
                    }
                }
                listing[0] = builder.GetString();
                return;
            }
            if (command.Equals("LIST")) {
                // A negative recentDays selects 30 days; 7 gives 604,800,000 ms. Entries newer
                // than the limit show a time, older ones the year, and the two spaces in the year
                // format keep both date forms 12 characters wide.
                long recentLimit = recentDays >= 0 ? recentDays*MillisPerDay : MillisPerThirtyDays;
                ObjectList permissions = new ObjectList(), owners = new ObjectList(), groups = new ObjectList(),
                           sizes = new ObjectList(), dates = new ObjectList(), names = new ObjectList();
                TextBuffer output = new TextBuffer();
                for (int i = 0; i < files.Length; i++) {
                    if (mask.Length <= 0 || FileMaskMatcher.Matches(files[i].GetName(), mask)) {
                        // Permission, owner and group come from the FileEntry, so every listed
                        // file shares them; only size, date and name come from each file.
                        AddOwnerColumns(files[i], entry, permissions, owners, groups);
                        sizes.Add(files[i].IsFile() ? files[i].Length + "" : (object)"0");
                        string dateFormat = "MMM dd  yyyy";
                        if (Core.ArrayCopyHelper.CurrentTimeMillis() - files[i].LastModified() < recentLimit) {
                            dateFormat = "MMM dd HH:mm";
                        }
                        DateStamper stamp;
                        dates.Add((stamp = new DateStamper(files[i].LastModified())).Format(dateFormat));
                        names.Add(files[i].GetName());
                    }
                }
                int ownerWidth = ColumnWidth(owners), groupWidth = ColumnWidth(groups);
                // The link count is a fixed 1; owner and group widths are the longest values
                // collected, and size gets a width of 20.
                string format = "%s 1 %" + ownerWidth + "s %" + groupWidth + "s %20s %s %s" + lineEnding;
                for (int i = 0; i < permissions.Size(); i++) {
                    output.AppendFormat(format, new object[] {
                        (string)permissions.Get(i), (string)owners.Get(i), (string)groups.Get(i),
                        (string)sizes.Get(i), (string)dates.Get(i), (string)names.Get(i)
                    });
                }
                listing[0] = output.GetText();
            }
            return;
        }

        /// <summary>
        /// entries is flat, six strings per entry: name, size, modified time as yyyyMMddHHmmss,
        /// "true" in any case for a file, permission digits such as 755, and a ';' separated fact
        /// list; its size must be a multiple of six. The reply text is returned, and "" for an
        /// unknown command.
        /// </summary>
        public static string BuildListingFromEntries(string command, string path, string lineEnding, FileEntry entry,
                ObjectList entries, int recentDays, ResponseLogger logger) {
            int fieldCount = 6;
            int slash = path.LastIndexOf("/", StringComparison.Ordinal);
            string mask = "";
            if (slash >= 0 && (command.Equals("LIST") || command.Equals("MLSD"))) {
                string lastPart = StringUtil.SubstringFrom(path, slash + 1);
                if (lastPart.Contains("*") || lastPart.Contains("?") ||
                        lastPart.IndexOf("[", StringComparison.Ordinal) >= 0 &&
                        lastPart.IndexOf("]", StringComparison.Ordinal) > lastPart.IndexOf("[", StringComparison.Ordinal)) {
                    mask = lastPart;
                }
            }
            TextBuilder builder = new TextBuilder();
            if (command.Equals("MLST")) {
                string name = path;
                if (slash >= 0) {
                    name = StringUtil.SubstringFrom(name, slash + 1);
                }
                // MLST answers with the first entry whose name equals the last path segment, or
                // 550 when none does; its size and time are copied unchecked.
                for (int i = 0; i < entries.Size(); i += fieldCount) {
                    string entryName = (string)entries.Get(i), size = (string)entries.Get(i + 1), modified = (string)entries.Get(i + 2);
                    bool isFile = "true".Equals(((string)entries.Get(i + 3)).ToLower(CultureInfo.InvariantCulture));
                    if (entryName.Equals(name)) {
                        builder.Append("250-Listing " + path + lineEnding);
                        if (!isFile) {
                            builder.Append(" type=dir;modify=" + modified + "; " + path + lineEnding);
                        } else {
                            builder.Append(" type=file;size=" + size + ";modify=" + modified + "; " + path + lineEnding);
                        }
                        builder.Append("250 End");
                        return builder.GetString();
                    }
                }
                return "550 File or directory not found.";
            }
            if (command.Equals("NLST")) {
                for (int i = 0; i < entries.Size(); i += fieldCount) {
                    string entryName = (string)entries.Get(i);
                    builder.Append(entryName);
                    builder.Append(lineEnding);
                }
                return builder.GetString();
            }
            if (command.Equals("MLSD")) {
                // MLSD also copies size and time as given; only LIST validates them.
                for (int i = 0; i < entries.Size(); i += fieldCount) {
                    string entryName = (string)entries.Get(i), size = (string)entries.Get(i + 1), modified = (string)entries.Get(i + 2);
                    bool isFile = "true".Equals(((string)entries.Get(i + 3)).ToLower(CultureInfo.InvariantCulture));
                    if (mask.Length <= 0 || FileMaskMatcher.Matches(entryName, mask)) {
                        builder.Append("type=");
                        if (isFile) {
                            builder.Append("file;");
                            builder.Append("size=" + size + ";");
                        } else {
                            builder.Append("dir;");
                        }
                        builder.Append("modify=");
                        builder.Append(modified);
                        builder.Append("; " + entryName + lineEnding);
                    }
                }
                return builder.GetString();
            }
            if (!command.Equals("LIST")) {
                return "";
            }
            long recentLimit = recentDays >= 0 ? recentDays*MillisPerDay : MillisPerThirtyDays;
            ObjectList
                permissions = new ObjectList(),
                links = new ObjectList(),
                owners = new ObjectList(),
                groups = new ObjectList(),
                dates = new ObjectList(),
                sizes = new ObjectList(),
                names = new ObjectList();
            TextBuffer output = new TextBuffer();
            for (int i = 0; i < entries.Size(); i += fieldCount) {
                string name = (string)entries.Get(i),
                       size = (string)entries.Get(i + 1),
                       modified = (string)entries.Get(i + 2);
                bool isFile = "true".Equals(((string)entries.Get(i + 3)).ToLower(CultureInfo.InvariantCulture));
                int permission;
                // A permission that fails to parse or that FormatPermissions rejects is logged
                // with code 202 and the entry skipped; a bad modified time is handled the same way
                // below.
                try {
                    permission = (int)StringUtil.ParseLong((string)entries.Get(i + 4));
                } catch (Exception) {
                    logger.Log(202, "The DirEntry \"" + name + "\" has an invalid permission value \"" + (string)entries.Get(i + 4) + "\", ignore it.");
                    continue;
                }
                string facts = (string)entries.Get(i + 5);
                string permissionText = FormatPermissions(permission);
                if (permissionText == null) {
                    logger.Log(202, "The DirEntry \"" + name + "\" has an invalid permission value \"" + permission + "\", ignore it.");
                    continue;
                }
                DateStamper stamp = ParseModifiedTime(modified);
                if (stamp == null) {
                    logger.Log(202, "The DirEntry \"" + name + "\" has an invalid modified time string \"" + modified + "\", ignore it.");
                    continue;
                }
                // The mask is tested after validation, so a malformed entry is logged even when
                // the mask would have excluded it.
                if (mask.Length > 0 && !FileMaskMatcher.Matches(name, mask)) {
                    continue;
                }
                char[] fileType = new char[] {isFile ? '-' : 'd'};
                int[] linkCount = new int[] {1};
                // Defaults: type from the isFile flag, one link, owner from the entry's name and
                // group from its display name; ApplyEntryFacts may override each through these
                // one-element arrays.
                string[] owner = new string[] {entry.GetName()}, group = new string[] {entry.GetDisplayName()}, linkTarget = new string[] {""};
                ApplyEntryFacts(facts, fileType, linkCount, owner, group, linkTarget);
                links.Add(linkCount[0] + "");
                owners.Add(owner[0]);
                groups.Add(group[0]);
                sizes.Add(isFile ? size : "0");
                permissions.Add(fileType[0] + permissionText);
                // A link target is shown in the name column as name -> target.
                if (linkTarget[0].Length > 0) {
                    name = name + " -> " + linkTarget[0];
                }
                string dateFormat = "MMM dd  yyyy";
                if (Core.ArrayCopyHelper.CurrentTimeMillis() - stamp.GetTime() < recentLimit) {
                    dateFormat = "MMM dd HH:mm";
                }
                dates.Add(stamp.FormatDate(dateFormat));
                names.Add(name);
            }
            int
                linkWidth = ColumnWidth(links),
                ownerWidth = ColumnWidth(owners),
                groupWidth = ColumnWidth(groups);
            // Here the link count comes from each entry, so its column width also follows the
            // longest value.
            string format = "%s %" + linkWidth + "s %" + ownerWidth + "s %" + groupWidth + "s %20s %s %s" + lineEnding;
            for (int i = 0; i < permissions.Size(); i++) {
                output.AppendFormat(format, new object[] {
                    (string)permissions.Get(i), (string)links.Get(i), (string)owners.Get(i),
                    (string)groups.Get(i), (string)sizes.Get(i), (string)dates.Get(i),
                    (string)names.Get(i)
                });
            }
            return output.GetText();
        }

        /// <summary>
        /// Returns "" when rootPath is empty or path does not start with it. Otherwise the rest,
        /// less one leading separator, is joined to the absolute root and returned as joined, but
        /// only if its fully resolved form stays inside the root: root /srv/ftp, rootPath /home and
        /// path /home/a/../b give /srv/ftp/a/../b, while /home/../../etc resolves to /etc and gives
        /// "".
        /// </summary>
        public static string GetPhysicalPath(string rootDirectory, string rootPath, string path) {
            if (rootPath.Length > 0 && path.StartsWith(rootPath, StringComparison.Ordinal)) {
                path = StringUtil.SubstringFrom(path, rootPath.Length).Trim();
                if (path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("\\", StringComparison.Ordinal)) {
                    if (path.Length == 1) {
                        path = "";
                    } else {
                        path = StringUtil.SubstringFrom(path, 1);
                    }
                }
            } else {
                return "";
            }
            FilePath root = new FilePath(rootDirectory);
            rootDirectory = root.GetAbsolutePath();
            string physicalPath = System.IO.Path.Combine(rootDirectory, path);
            if (!IsUnderDirectory(rootDirectory, System.IO.Path.GetFullPath(physicalPath))) {
                return "";
            }
            return physicalPath;
        }

        /// <summary>
        /// Both paths are compared ordinally after trailing separators are trimmed; the separator
        /// appended to the base keeps /srv/ftp2 from matching /srv/ftp.
        /// </summary>
        private static bool IsUnderDirectory(string baseDirectory, string fullPath) {
            string basePath = System.IO.Path.GetFullPath(baseDirectory)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).Equals(basePath, StringComparison.Ordinal)) {
                return true;
            }
            return fullPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// False when path lies outside rootPath, true when there is no root directory to check,
        /// otherwise whether the mapped physical path is an existing directory.
        /// </summary>
        public static bool IsDirectoryInRoot(string rootDirectory, string rootPath, string path) {
            if (!path.StartsWith(rootPath, StringComparison.Ordinal)) {
                return false;
            }
            if (StringUtil.IsNullOrEmpty(rootDirectory)) {
                return true;
            }
            return new FilePath(GetPhysicalPath(rootDirectory, rootPath, path)).IsDirectory();
        }

        /// <summary>
        /// An absolute path is returned as given, with its dots unresolved; a relative one is
        /// joined to currentPath first.
        /// </summary>
        public static string NormalizePath(string currentPath, string path) {
            string combined = "";
            if (path.StartsWith("/", StringComparison.Ordinal)) {
                return path;
            }
            if (currentPath.EndsWith("/", StringComparison.Ordinal)) {
                combined = currentPath + path;
            } else {
                combined = currentPath + "/" + path;
            }
            string[] segments = StringUtil.Split(combined, "/", true, false);
            bool changed = false;
            for (int i = 0; i < segments.Length; i++) {
                if (segments[i].Equals(".")) {
                    segments[i] = null;
                    changed = true;
                } else if (segments[i].Equals("..")) {
                    // A .. clears the nearest earlier segment still present that is not itself ..,
                    // and clears itself; in a/b/../c this drops b and the .., while a .. with
                    // nothing left to cancel is kept.
                    for (int j = i - 1; j >= 0; j--) {
                        if (segments[j] != null && !segments[j].Equals("..")) {
                            segments[j] = null;
                            segments[i] = null;
                            changed = true;
                            break;
                        }
                    }
                }
            }
            // With no . or .. removed, the joined string is returned unchanged.
            if (!changed) {
                return combined;
            }
            TextBuilder builder = new TextBuilder();
            if (combined.StartsWith("/", StringComparison.Ordinal)) {
                builder.Append("/");
            }
            for (int i = 0; i < segments.Length; i++) {
                if (segments[i] != null) {
                    builder.Append(segments[i]);
                    builder.Append("/");
                }
            }
            string result = builder.GetString();
            // The rebuild leaves a trailing slash, which is kept only when the joined path had
            // one.
            if (!combined.EndsWith("/", StringComparison.Ordinal)) {
                result = StringUtil.Substring(result, 0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// Only an existing file is accepted. The time must be 14 characters (yyyyMMddHHmmss) or 18
        /// (with .fff), and any failure returns false with errorMessage[0] set.
        /// </summary>
        public static bool SetModifiedTime(string fileName, string time, string[] errorMessage) {
            FilePath file = new FilePath(fileName);
            if (!file.IsFile()) {
                errorMessage[0] = "The file \"" + fileName + "\" does not exist.";
                return false;
            }
            if (time.Length != 14 && time.Length != 18) {
                errorMessage[0] =
                        "Invalid time value \"" + time +
                        "\"; it should be in the format of 'yyyyMMddHHmmss' or 'yyyyMMddHHmmss.fff'.";
                return false;
            }
            try {
                DateTime modified = DateStamper.Parse(time, new string[] {"yyyyMMddHHmmss", "yyyyMMddHHmmss.fff"}, false);
                file.SetLastModified(ToUnixMilliseconds(modified));
            } catch (Exception ex) {
                errorMessage[0] = EngineException.GetMessage(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The extension starts at the last dot only when that dot lies after the last / or \ and
        /// is not the name's first character, so .profile has none. A counter from 0 goes before
        /// the extension, so report.txt tries report0.txt, report1.txt and on; the extension and
        /// counter come back through the arrays.
        /// </summary>
        public static FilePath FindUniqueName(string fileName, string[] extension, string[] suffix) {
            string baseName = fileName, ext = "";
            int dot = fileName.LastIndexOf(".", StringComparison.Ordinal);
            int separator = Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\'));
            if (dot > separator + 1) {
                baseName = StringUtil.Substring(fileName, 0, dot);
                ext = StringUtil.SubstringFrom(fileName, dot);
            }
            int counter = 0;
            while (new FilePath(baseName + counter + ext).Exists()) {
                counter++;
            }
            extension[0] = ext;
            suffix[0] = counter + "";
            return new FilePath(baseName + counter + ext);
        }

        public static long ToUnixMilliseconds(DateTime time) {
            // DateTime subtraction ignores Kind, so the result is milliseconds since the epoch
            // only when time is in UTC.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return (long)(time - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Reads the value as three decimal digits, owner, group, other: 755 gives rwxr-xr-x and
        /// 640 gives rw-r-----. A negative value, more than three digits or any digit above 7 gives
        /// null, and 0 gives ---------.
        /// </summary>
        public static string FormatPermissions(int permission) {
            if (permission < 0) {
                return null;
            }
            int
                other = permission%10;
            permission /= 10;
            int group = permission%10;
            permission /= 10;
            int owner = permission%10;
            permission /= 10;
            if (permission != 0 || other < 0 || group < 0 || owner < 0 || other > 7 || group > 7 || owner > 7) {
                return null;
            }
            return PermissionTriplets[owner] + PermissionTriplets[group] + PermissionTriplets[other];
        }

        /// <summary>
        /// Accepts exactly 14 ASCII digits as yyyyMMddHHmmss; any other length or character, or a
        /// failed parse such as month 13, gives null.
        /// </summary>
        public static DateStamper ParseModifiedTime(string time) {
            if (time.Length != 14) {
                return null;
            }
            for (int i = 0; i < time.Length; i++) {
                if (time[i] < '0' || time[i] > '9') {
                    return null;
                }
            }
            try {
                return new DateStamper(time, "yyyyMMddHHmmss");
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// The longest ToString length in the column, or 0 for an empty column.
        /// </summary>
        private static int ColumnWidth(ObjectList column) {
            int width = 0;
            for (int i = 0; i < column.Size(); i++) {
                if (column.Get(i).ToString().Length > width) {
                    width = column.Get(i).ToString().Length;
                }
            }
            return width;
        }

        private static void AddOwnerColumns(FilePath file, FileEntry entry, ObjectList permissions, ObjectList owners, ObjectList groups) {
            string permission = file.IsFile() ? entry.GetFilePermissionString() : entry.GetDirectoryPermissionString(), owner = entry.GetName(), group = entry.GetDisplayName();
            permissions.Add(permission);
            owners.Add(owner);
            groups.Add(group);
        }

        /// <summary>
        /// Each ';' separated part must split into exactly name=value with a non-empty value, and
        /// names match ignoring case. filetype applies only when it is one character but counts as
        /// given either way, so only a linkname with no filetype sets type l. A bad nlink keeps the
        /// previous count.
        /// </summary>
        private static void ApplyEntryFacts(string facts, char[] fileType, int[] linkCount, string[] owner, string[] group, string[] linkTarget) {
            string[] parts = StringUtil.Split(facts, ";", true, false);
            bool hasLink = false, hasFileType = false;
            for (int i = 0; i < parts.Length; i++) {
                string[] pair = StringUtil.Split(parts[i], "=", true, false);
                if (pair.Length != 2 || pair[1].Length <= 0) {
                    continue;
                }
                string name = pair[0].ToLower(CultureInfo.InvariantCulture);
                if (name.Equals("filetype")) {
                    if (pair[1].Length == 1) {
                        fileType[0] = pair[1][0];
                    }
                    hasFileType = true;
                } else if (name.Equals("nlink")) {
                    try {
                        linkCount[0] = (int)StringUtil.ParseLong(pair[1]);
                    } catch (Exception) {
                        // ignore
                    }
                } else if (name.Equals("owner")) {
                    owner[0] = pair[1];
                } else if (name.Equals("ownergroup")) {
                    group[0] = pair[1];
                } else if (name.Equals("linkname")) {
                    linkTarget[0] = pair[1];
                    hasLink = true;
                }
            }
            if (hasLink && !hasFileType) {
                fileType[0] = 'l';
            }
        }

        /// <summary>
        /// Indexed by one permission digit whose bits stand for r (4), w (2) and x (1).
        /// </summary>
        private static string[] PermissionTriplets = new string[] { "---", "--x", "-w-", "-wx", "r--", "r-x", "rw-", "rwx", "---", "--x" };
    }
}
