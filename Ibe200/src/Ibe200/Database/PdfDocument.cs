/*
 * Reads a PDF file into sections, finds objects by number and generation, edits entries of the
 * catalog, and writes the document back out. Read scans the file line by line with PeekNextToken.
 * It collects indirect objects, free and compressed cross-reference entries and a trailer for each
 * section, and closes a section at each %%EOF. It then resolves Root from the newest trailer and
 * trims stream data to its Length. Read adds one entry per section to _objectLists,
 * _xrefEntryLists and _trailers, and Write reads all three by that shared index. FindObject checks
 * a cache first, then the sections from newest to oldest. As a last step it unpacks an object
 * stream and calls itself again. AddIndirectObject and NextObjectNumber place new objects in the
 * newest section.
 */
using System;

namespace Ibe200.Database
{
    /// <summary>
    /// Only Read sets _root, so a document built with the default constructor has empty section
    /// lists and its catalog accessors return null.
    /// </summary>
    internal class PdfDocument
    {
        /// <summary>
        /// The catalog, found by following the newest trailer's Root reference; every page, form,
        /// metadata, names and AF accessor starts from it.
        /// </summary>
        private PdfObject _root;

        /// <summary>
        /// Returns null for an object number of 0 or less, for a negative generation, or when no
        /// sections are loaded. The search order is cache, then loaded sections, then object
        /// streams. Because later sections are searched first, an object redefined by an
        /// incremental update hides its older copy.
        /// </summary>
        public PdfObject FindObject(int objectNumber, int generation, IMessageSink log)
        {
            if (objectNumber <= 0 || generation < 0)
            {
                return null;
            }
            if (_objectLists == null || _objectLists.GetSize() <= 0)
            {
                return null;
            }
            // Within this class only AddIndirectObject fills the cache, so objects found by
            // scanning the lists are not cached by this method.
            PdfObject cached = GetCachedObject(objectNumber, generation);
            if (cached != null)
            {
                return cached;
            }
            // Walks from the newest section back, so the copy of an object in the latest update
            // wins over any earlier copy with the same number and generation.
            for (int listIndex = _objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
            {
                if (_objectLists.ElementAt(listIndex) != null)
                {
                    PdfObject found = FindObjectInList((Core.ObjectList)_objectLists.ElementAt(listIndex), objectNumber, generation);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            // Compressed objects can only be located through the stored cross-reference entries,
            // so without them the lookup ends here.
            if (_xrefEntryLists == null || _xrefEntryLists.GetSize() <= 0)
            {
                return null;
            }
            // For a compressed entry, Position holds the number of the object stream that contains
            // the object, not a byte offset. The outer loop stops as soon as streamNumber becomes
            // nonzero.
            int streamNumber = 0;
            for (int entryListIndex = _xrefEntryLists.GetSize() - 1; streamNumber == 0 && entryListIndex >= 0; entryListIndex--)
            {
                Core.ObjectList entries = (Core.ObjectList)_xrefEntryLists.ElementAt(entryListIndex);
                for (int entryIndex = 0; entryIndex < entries.GetSize(); entryIndex++)
                {
                    XrefEntry entry = (XrefEntry)entries.ElementAt(entryIndex);
                    // Compressed entries are matched by object number only; the requested
                    // generation is not compared.
                    if (entry.IsCompressed() && entry.ObjectNumber == objectNumber)
                    {
                        streamNumber = (int)entry.Position;
                        log.LogDebug("Object is compressed in stream obj " + streamNumber + " 0 obj.");
                        break;
                    }
                }
            }
            // A streamNumber of 0 means no compressed entry named this object, and the method
            // falls through to return null.
            if (streamNumber > 0)
            {
                // The object stream is fetched with generation 0 from the loaded lists only, so an
                // object stream is never unpacked to find another object stream.
                PdfObject objectStream = FindLoadedObject(streamNumber, 0);
                if (objectStream != null)
                {
                    log.LogDebug("Find stream obj. Starting extract stream obj.");
                    byte[] data = objectStream.DecodeStreamData(this, log);
                    // An object stream whose data decodes to nothing yields no objects, so the
                    // lookup ends with null instead of retrying.
                    if (data == null || data.Length == 0)
                    {
                        return null;
                    }
                    // First is the byte offset where object data begins. The bytes before it are
                    // pairs of object number and offset, relative to First. For example, a header
                    // "5 0 7 34" with First 12 places object 5 at byte 12 and object 7 at byte 46.
                    PdfObject firstEntry = objectStream.GetStreamEntry("First");
                    if (firstEntry == null)
                    {
                        return null;
                    }
                    int first = firstEntry.GetInt();
                    // First may equal the data length, which leaves an empty object area; the
                    // offset check further down then rejects every pair.
                    if (first < 0 || first > data.Length)
                    {
                        return null;
                    }
                    // The header is split on spaces and newlines and read as alternating number
                    // and offset tokens.
                    string[] offsetTokens = StringUtil.Split(StringUtil.BytesToString(data, 0, first), " \n", true);
                    if (offsetTokens == null || offsetTokens.Length < 2)
                    {
                        return null;
                    }
                    System.Collections.Hashtable offsets = new System.Collections.Hashtable();
                    // Steps two tokens at a time and stops before the last token, so a trailing
                    // unpaired token is ignored. A token that fails to parse is stored as -1.
                    for (int tokenIndex = 0; tokenIndex < offsetTokens.Length - 1; tokenIndex += 2)
                    {
                        log.LogDebug("Read object offset: " + offsetTokens[tokenIndex] + ", offset: " + offsetTokens[tokenIndex + 1] + ".");
                        HashtableHelper.Put(offsets, PdfConvert.ParseInt(offsetTokens[tokenIndex], -1), PdfConvert.ParseInt(offsetTokens[tokenIndex + 1], -1));
                    }
                    FileTextReader streamReader = null;
                    try
                    {
                        // The reader covers only the bytes after First, so the offsets from the
                        // header can be used for Seek without adjustment.
                        streamReader = new FileTextReader(StringUtil.CopyBytes(data, first, data.Length - first));
                        // Every object listed in this stream is extracted, not only the requested
                        // one. Each extracted object is appended to the object list of the section
                        // whose entry referred to it. Its compressed entry is then removed, so
                        // later lookups find the object directly. The inner loop runs backwards so
                        // RemoveElementAt does not skip the next entry.
                        for (int listIndex = _xrefEntryLists.GetSize() - 1; listIndex >= 0; listIndex--)
                        {
                            Core.ObjectList objects = (Core.ObjectList)_objectLists.ElementAt(listIndex);
                            Core.ObjectList entries = (Core.ObjectList)_xrefEntryLists.ElementAt(listIndex);
                            for (int entryIndex = entries.GetSize() - 1; entryIndex >= 0; entryIndex--)
                            {
                                XrefEntry entry = (XrefEntry)entries.ElementAt(entryIndex);
                                // An entry qualifies only when it points at this stream and the
                                // stream's header listed its object number.
                                if (entry.IsCompressed() && entry.Position == (long)streamNumber && offsets.ContainsKey(entry.ObjectNumber))
                                {
                                    int offset = (int)HashtableHelper.Get(offsets, entry.ObjectNumber);
                                    // Offsets that are negative, including -1 from a parse
                                    // failure, or that fall past the object area are skipped. The
                                    // entry stays in place for those objects.
                                    if (offset >= 0 && offset < data.Length - first)
                                    {
                                        streamReader.Seek((long)offset);
                                        log.LogDebug("Extract object " + entry.ObjectNumber + " 0 obj.");
                                        PdfObject extracted = PdfObject.ReadObject(streamReader, log);
                                        // Objects taken from an object stream are always given
                                        // generation 0.
                                        extracted.SetObjectIdentity(entry.ObjectNumber, 0);
                                        objects.Add(extracted);
                                        entries.RemoveElementAt(entryIndex);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.IO.IOException ex)
                    {
                        log.LogDebug("Unable decode stream obj. Error: " + EngineException.GetMessage(ex) + ".");
                    }
                    log.LogDebug("Remove stream obj from object list.");
                    // Removes the unpacked stream from every section and from the cache. Write
                    // therefore no longer emits it, and its contents are written as ordinary
                    // objects.
                    RemoveObjectEntry(objectStream);
                    log.LogDebug("Finished extracting stream obj.");
                    // The retry either finds the object in the lists or hits its remaining
                    // compressed entry again. In the second case FindLoadedObject now returns null
                    // because the stream was removed, so the recursion goes at most one level
                    // deep.
                    return FindObject(objectNumber, generation, log);
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every indirect object in every section that has the target's number and
        /// generation, not just the first match, and drops the matching cache key. A non-indirect
        /// target is ignored. The loops run backwards so removal does not shift unvisited items.
        /// </summary>
        public void RemoveObjectEntry(PdfObject target)
        {
            if (target == null || _objectLists == null || _objectLists.GetSize() <= 0 || !target.IsIndirect())
            {
                return;
            }
            for (int listIndex = _objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
            {
                Core.ObjectList objects = (Core.ObjectList)_objectLists.ElementAt(listIndex);
                if (objects != null)
                {
                    for (int objectIndex = objects.GetSize() - 1; objectIndex >= 0; objectIndex--)
                    {
                        PdfObject candidate = (PdfObject)objects.ElementAt(objectIndex);
                        if (candidate.IsIndirect() && candidate.GetObjectNumber() == target.GetObjectNumber() && candidate.GetGenerationNumber() == target.GetGenerationNumber())
                        {
                            objects.RemoveElementAt(objectIndex);
                            UpdateObjectCache(target.GetObjectNumber(), target.GetGenerationNumber(), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the catalog's AcroForm entry through any chain of references. Returns null if
        /// there is no catalog, the entry is absent, or a reference cannot be resolved.
        /// </summary>
        public PdfObject GetAcroForm(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            return ResolveReference(_root.GetEntry("AcroForm"), log);
        }

        /// <summary>
        /// Only the catalog entry is removed; the form dictionary itself stays in the object lists
        /// and is still emitted by Write.
        /// </summary>
        public void RemoveAcroForm()
        {
            if (_root != null)
            {
                _root.RemoveEntry("AcroForm");
            }
        }

        /// <summary>
        /// Moves leaf pages that sit under intermediate Pages nodes up into the root Kids array,
        /// points their Parent at the root Pages node, and then sets Count to the item count of
        /// Kids. The catalog must have a Pages node and a Kids array, since both results are used
        /// without a null check.
        /// </summary>
        public void FlattenPageTree(IMessageSink log)
        {
            PdfObject kids = GetPageKids(log);
            PdfObject pagesNode = GetPagesNode(log);
            // Kids is passed as both the target and the array to walk. CollectPages appends a page
            // only when the walked array differs from the target, so top-level pages stay where
            // they are and only nested pages are appended.
            CollectPages(PdfObject.CreateReference(pagesNode.GetObjectNumber(), pagesNode.GetGenerationNumber()), kids, kids, log);
            // Count is rewritten in place when present, and otherwise created, so the catalog's
            // Pages node always ends up with a Count entry.
            PdfObject count = pagesNode.GetEntry("Count");
            if (count == null)
            {
                count = PdfObject.CreateInteger(kids.GetItemCount());
                pagesNode.SetEntry("Count", count);
                return;
            }
            count.SetInt(kids.GetItemCount());
        }

        /// <summary>
        /// Resolves the catalog's Pages entry, following references; null without a catalog or when
        /// the reference cannot be resolved.
        /// </summary>
        public PdfObject GetPagesNode(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            return ResolveReference(_root.GetEntry("Pages"), log);
        }

        /// <summary>
        /// Returns only the Kids array of the root Pages node. Pages under nested Pages nodes are
        /// not included unless FlattenPageTree has run first.
        /// </summary>
        public PdfObject GetPageKids(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            PdfObject pagesNode = GetPagesNode(log);
            if (pagesNode == null)
            {
                return null;
            }
            return ResolveReference(pagesNode.GetEntry("Kids"), log);
        }

        /// <summary>
        /// Looks for the page in the top-level Kids array only. It compares each kid's reference
        /// numbers with the page's own identity, so the argument must be the indirect page object,
        /// not a reference to it. Only the first match is cleared, and Count is then rewritten from
        /// the array's item count. A page that is not found leaves everything unchanged.
        /// </summary>
        public void RemovePage(PdfObject page, IMessageSink log)
        {
            if (page == null)
            {
                return;
            }
            PdfObject kids = GetPageKids(log);
            if (kids == null)
            {
                return;
            }
            int kidCount = kids.GetItemCount();
            for (int kidIndex = 0; kidIndex < kidCount; kidIndex++)
            {
                PdfObject kid = kids.GetItem(kidIndex);
                // Each item of Kids is expected to be a reference, since its target numbers are
                // read directly.
                if (kid.GetRefObjectNumber() == page.GetObjectNumber() && kid.GetRefGeneration() == page.GetGenerationNumber())
                {
                    // The slot is set to null rather than the page object being removed from the
                    // object lists, so the page dictionary itself is still written.
                    kids.SetItem(kidIndex, null);
                    PdfObject pagesNode = GetPagesNode(log);
                    PdfObject count = pagesNode.GetEntry("Count");
                    if (count == null)
                    {
                        count = PdfObject.CreateInteger(kids.GetItemCount());
                        pagesNode.SetEntry("Count", count);
                        return;
                    }
                    count.SetInt(kids.GetItemCount());
                    return;
                }
            }
        }

        /// <summary>
        /// Registers the page as an indirect object and appends a reference to it to the top-level
        /// Kids array. Count is updated or created, and the new reference is returned. The page's
        /// Parent entry is left as the caller set it. Throws code 3004 when there is no Kids array
        /// to append to.
        /// </summary>
        public PdfObject AppendPage(PdfObject page, IMessageSink log)
        {
            if (page == null)
            {
                return null;
            }
            PdfObject kids = GetPageKids(log);
            if (kids == null)
            {
                throw new EngineException(3004, "Unable to append page, no Page Tree Nodes.");
            }
            // A page without an identity gets the next free object number and generation 0; an
            // already indirect page keeps its numbers.
            PdfObject reference = AddIndirectObject(page);
            kids.AddItem(reference);
            PdfObject pagesNode = GetPagesNode(log);
            PdfObject count = pagesNode.GetEntry("Count");
            if (count == null)
            {
                count = PdfObject.CreateInteger(kids.GetItemCount());
                pagesNode.SetEntry("Count", count);
            }
            else
            {
                count.SetInt(kids.GetItemCount());
            }
            return reference;
        }

        /// <summary>
        /// Follows a chain of references until it reaches a non-reference object. Returns null when
        /// a link cannot be found. Each visited "number generation" pair is recorded, so a cycle
        /// also returns null. For example, 5 0 R pointing to 7 0 R pointing back to 5 0 R stops
        /// when "5 0" is seen a second time.
        /// </summary>
        public PdfObject ResolveReference(PdfObject value, IMessageSink log)
        {
            if (value == null)
            {
                return null;
            }
            System.Collections.Generic.HashSet<string> visited = new System.Collections.Generic.HashSet<string>();
            PdfObject current = value;
            while (current != null && current.GetObjectType() == PdfObject.Reference)
            {
                if (!visited.Add(current.GetRefObjectNumber() + " " + current.GetRefGeneration()))
                {
                    return null;
                }
                // FindObject may unpack an object stream here, so resolving a reference can add
                // objects to the section lists.
                current = FindObject(current.GetRefObjectNumber(), current.GetRefGeneration(), log);
            }
            return current;
        }

        /// <summary>
        /// Does the same cache and list search as FindObject but never unpacks object streams. It
        /// has no guard of its own, so _objectLists must be non-null when it is called.
        /// </summary>
        private PdfObject FindLoadedObject(int objectNumber, int generation)
        {
            PdfObject cached = GetCachedObject(objectNumber, generation);
            if (cached != null)
            {
                return cached;
            }
            for (int listIndex = _objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
            {
                PdfObject found = FindObjectInList((Core.ObjectList)_objectLists.ElementAt(listIndex), objectNumber, generation);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives a non-indirect value the next free number with generation 0 and appends it to the
        /// newest section. The object is also cached under its identity, and a new reference to it
        /// is returned for the caller to store in place of the object.
        /// </summary>
        public PdfObject AddIndirectObject(PdfObject value)
        {
            if (!value.IsIndirect())
            {
                value.SetObjectIdentity(NextObjectNumber(), 0);
            }
            // When the list of sections is missing, the cache is recreated with it so the two stay
            // consistent.
            if (_objectLists == null)
            {
                _objectLists = new Core.ObjectList();
                _objectCache = new System.Collections.Hashtable();
            }
            // New objects always go into the last section, so Write emits them in the final
            // update.
            if (_objectLists.GetSize() <= 0)
            {
                _objectLists.Add(new Core.ObjectList());
            }
            ((Core.ObjectList)_objectLists.ElementAt(_objectLists.GetSize() - 1)).Add(value);
            // The cache entry lets FindObject return the new object without scanning the lists.
            UpdateObjectCache(value.GetObjectNumber(), value.GetGenerationNumber(), value);
            return PdfObject.CreateReference(value.GetObjectNumber(), value.GetGenerationNumber());
        }

        /// <summary>
        /// Looks up a font dictionary by its Name entry; the name may be given with or without a
        /// leading slash. Scans all sections newest first for a dictionary whose Type is Font
        /// (case-insensitive) and whose Name matches exactly. Only hits are cached, so a name that
        /// is never found is rescanned on every call.
        /// </summary>
        public PdfObject FindFont(string name, IMessageSink log)
        {
            if (StringUtil.IsEmpty(name))
            {
                return null;
            }
            if (name.StartsWith("/", StringComparison.Ordinal))
            {
                name = StringUtil.Substring(name, 1);
            }
            if (StringUtil.IsEmpty(name))
            {
                return null;
            }
            // The cache key is the name without its slash, so "/F1" and "F1" share one entry.
            if (_fontCache.ContainsKey(name))
            {
                return (PdfObject)HashtableHelper.Get(_fontCache, name);
            }
            if (_objectLists == null || _objectLists.GetSize() <= 0)
            {
                return null;
            }
            log.LogDebug("Start traversing to find the font [" + name + "]...");
            for (int listIndex = _objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
            {
                Core.ObjectList objects = (Core.ObjectList)_objectLists.ElementAt(listIndex);
                if (objects != null)
                {
                    for (int objectIndex = objects.GetSize() - 1; objectIndex >= 0; objectIndex--)
                    {
                        PdfObject candidate = (PdfObject)objects.ElementAt(objectIndex);
                        if (candidate != null && candidate.GetObjectType() == PdfObject.Dictionary)
                        {
                            PdfObject type = candidate.GetEntry("Type");
                            if (type != null && StringUtil.EqualsIgnoreCase(type.GetTextValue(), "Font"))
                            {
                                log.LogDebug("Found a font type object.");
                                PdfObject fontName = candidate.GetEntry("Name");
                                // Name is compared case-sensitively with ordinal equality, unlike
                                // the Type check above.
                                if (fontName != null && name.Equals(fontName.GetTextValue()))
                                {
                                    HashtableHelper.Put(_fontCache, name, candidate);
                                    log.LogDebug("Found a valid font object for [" + name + "].");
                                    return candidate;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the catalog's Metadata entry through any references; null without a catalog or
        /// entry.
        /// </summary>
        public PdfObject GetMetadata(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            return ResolveReference(_root.GetEntry("Metadata"), log);
        }

        /// <summary>
        /// Accepts a metadata stream or a reference to one and throws code 3004 if it does not
        /// resolve to a stream. Does nothing when the document has no catalog or the argument is
        /// null.
        /// </summary>
        public void SetMetadata(PdfObject metadata, IMessageSink log)
        {
            if (_root == null || metadata == null)
            {
                return;
            }
            PdfObject resolved = metadata.GetObjectType() == PdfObject.Reference ? ResolveReference(metadata, log) : metadata;
            if (resolved == null || resolved.GetObjectType() != PdfObject.Stream)
            {
                throw new EngineException(3004, "The Metadata Stream is null or type is not stream.");
            }
            // The catalog always receives a reference. An existing reference is stored as given.
            // An indirect stream is referenced by its own numbers without being added to the
            // lists, so it must already be in one. A direct stream is first registered through
            // AddIndirectObject.
            _root.SetEntry("Metadata", metadata.GetObjectType() == PdfObject.Reference ? metadata : (metadata.IsIndirect() ? PdfObject.CreateReference(metadata.GetObjectNumber(), metadata.GetGenerationNumber()) : AddIndirectObject(metadata)));
        }

        /// <summary>
        /// Resolves the catalog's Names entry through any references; null without a catalog or
        /// entry.
        /// </summary>
        public PdfObject GetNames(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            return ResolveReference(_root.GetEntry("Names"), log);
        }

        /// <summary>
        /// Stores the value exactly as given, direct or reference, with no type check; a null value
        /// or a missing catalog leaves the entry untouched.
        /// </summary>
        public void SetNames(PdfObject names, IMessageSink log)
        {
            if (_root == null || names == null)
            {
                return;
            }
            _root.SetEntry("Names", names);
        }

        /// <summary>
        /// Resolves the catalog's AF entry through any references; null without a catalog or entry.
        /// </summary>
        public PdfObject GetAF(IMessageSink log)
        {
            if (_root == null)
            {
                return null;
            }
            return ResolveReference(_root.GetEntry("AF"), log);
        }

        /// <summary>
        /// Stores the value exactly as given with no type check; a null value or a missing catalog
        /// does nothing.
        /// </summary>
        public void SetAF(PdfObject associatedFiles, IMessageSink log)
        {
            if (_root == null || associatedFiles == null)
            {
                return;
            }
            _root.SetEntry("AF", associatedFiles);
        }

        /// <summary>
        /// Walks one Kids array. Each nested Pages node is handled by recursing into its own Kids
        /// with the same target and parent, and its slot is then cleared. Each leaf page found in
        /// an array other than the target gets its Parent set and its reference appended to the
        /// target. Every kid must resolve to a dictionary with a Type entry.
        /// </summary>
        private void CollectPages(PdfObject parentReference, PdfObject target, PdfObject kids, IMessageSink log)
        {
            if (target == null || kids == null)
            {
                return;
            }
            // The count is captured before the loop, so references appended to the target while it
            // is also the walked array are not visited again.
            int kidCount = kids.GetItemCount();
            for (int kidIndex = 0; kidIndex < kidCount; kidIndex++)
            {
                PdfObject kid = ResolveReference(kids.GetItem(kidIndex), log);
                string type = kid.GetEntry("Type").GetTextValue();
                if (StringUtil.EqualsIgnoreCase(type, "pages"))
                {
                    // Recursing with the nested node's own Kids means its pages are appended to
                    // the top-level target, however deep the nesting.
                    CollectPages(parentReference, target, ResolveReference(kid.GetEntry("Kids"), log), log);
                    kids.SetItem(kidIndex, null);
                    // Both counters step back together, so the loop reads the same index again
                    // next time with one fewer remaining item.
                    kidIndex--;
                    kidCount--;
                }
                // Reference equality: at the top level the page is already in the target, so it is
                // neither re-parented nor appended a second time.
                if (StringUtil.EqualsIgnoreCase(type, "page") && target != kids)
                {
                    kid.SetEntry("Parent", parentReference);
                    // The original array item, normally a reference, is appended rather than the
                    // resolved dictionary, so the target keeps holding references.
                    target.AddItem(kids.GetItem(kidIndex));
                }
            }
        }

        /// <summary>
        /// On the first call, finds the highest object number among all loaded objects and all
        /// stored cross-reference entries, then returns one more. The highest value is kept in
        /// _lastObjectNumber, and later calls only increment it. For example, objects up to 12 and
        /// a free entry for 15 give 16, then 17.
        /// </summary>
        private int NextObjectNumber()
        {
            if (_lastObjectNumber <= -1)
            {
                int highest = 0;
                if (_objectLists == null || _objectLists.GetSize() <= 0)
                {
                    // These early returns do not store the counter, so the next call scans again
                    // and sees any object added in between.
                    return highest + 1;
                }
                for (int listIndex = _objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
                {
                    if (_objectLists.ElementAt(listIndex) != null)
                    {
                        Core.ObjectList objects = (Core.ObjectList)_objectLists.ElementAt(listIndex);
                        for (int objectIndex = 0; objectIndex < objects.GetSize(); objectIndex++)
                        {
                            PdfObject candidate = (PdfObject)objects.ElementAt(objectIndex);
                            if (candidate.GetObjectNumber() > highest)
                            {
                                highest = candidate.GetObjectNumber();
                            }
                        }
                    }
                }
                if (_xrefEntryLists == null || _xrefEntryLists.GetSize() <= 0)
                {
                    return highest + 1;
                }
                for (int entryListIndex = 0; entryListIndex < _xrefEntryLists.GetSize(); entryListIndex++)
                {
                    if (_xrefEntryLists.ElementAt(entryListIndex) != null)
                    {
                        Core.ObjectList entries = (Core.ObjectList)_xrefEntryLists.ElementAt(entryListIndex);
                        for (int entryIndex = 0; entryIndex < entries.GetSize(); entryIndex++)
                        {
                            XrefEntry entry = (XrefEntry)entries.ElementAt(entryIndex);
                            if (entry.ObjectNumber > highest)
                            {
                                highest = entry.ObjectNumber;
                            }
                        }
                    }
                }
                // Objects added after this point are not rescanned; the counter alone keeps new
                // numbers unique.
                _lastObjectNumber = highest;
            }
            _lastObjectNumber++;
            return _lastObjectNumber;
        }

        /// <summary>
        /// A null value removes the cache key and any other value stores it. The "number
        /// generation" key format must match GetCachedObject.
        /// </summary>
        private void UpdateObjectCache(int objectNumber, int generation, PdfObject value)
        {
            string key = objectNumber + " " + generation;
            if (value == null)
            {
                if (_objectCache.ContainsKey(key))
                {
                    _objectCache.Remove(key);
                    return;
                }
            }
            else
            {
                HashtableHelper.Put(_objectCache, key, value);
            }
        }

        /// <summary>
        /// Returns null when the pair is not cached; the key is built the same way as in
        /// UpdateObjectCache.
        /// </summary>
        private PdfObject GetCachedObject(int objectNumber, int generation)
        {
            string key = objectNumber + " " + generation;
            return (PdfObject)(_objectCache.ContainsKey(key) ? HashtableHelper.Get(_objectCache, key) : null);
        }

        /// <summary>
        /// Builds a document from a reader positioned at the file start. Any structural problem
        /// throws code 3004. A section runs up to each %%EOF and commits its objects, free and
        /// compressed entries, and trailer. Incremental updates therefore become separate sections.
        /// After the loop the catalog is resolved from the newest trailer, and stream lengths are
        /// fixed.
        /// </summary>
        public static PdfDocument Read(FileTextReader reader, IMessageSink log)
        {
            PdfDocument document = null;
            log.LogInfo("Starting to read the PDF file.");
            try
            {
                document = new PdfDocument();

                log.LogDebug("Starting to read the PDF File Header.");
                string header = reader.ReadLine();
                log.LogDebug("Read file header: " + header + ".");
                if (!header.StartsWith("%PDF-", StringComparison.Ordinal))
                {
                    throw new EngineException(3004, "Unknown pdf format. Cannot find File Header");
                }
                // The version is kept in tenths, so "%PDF-1.4" becomes 14; a header that fails to
                // parse gives 0 and is rejected by the range check.
                document._version = (int)(PdfConvert.ParseDouble(StringUtil.Substring(header, 5), 0) * 10);
                if (document._version < 10 || document._version > 17)
                {
                    throw new EngineException(3004, "Unsupported pdf version " + document._version + ".");
                }
                log.LogInfo("PDF version is " + document._version + ".");

                log.LogDebug("Starting to read the PDF Binary Comments.");
                // 37 is the code of '%', so a comment line right after the header is kept as the
                // binary comment and written back by Write.
                if (reader.Peek() == 37)
                {
                    log.LogDebug("Find Binary Comments");
                    document._binaryComment.AppendBytes(reader.ReadLineBytes());
                }
                else
                {
                    log.LogDebug("Do not find Binary Comments, skip.");
                }

                log.LogDebug("Starting to read the indirect objects.");
                PdfObject trailer = null;
                Core.ObjectList objects = new Core.ObjectList();
                Core.ObjectList xrefEntries = new Core.ObjectList();
                string token = PeekNextToken(reader);
                // State 1 is normal reading. State 2 means a dictionary with a Linearized entry
                // was just read. State 3 means the first-page cross-reference data that follows it
                // has been seen. The section that ends while the state is not 1 is dropped except
                // for its entries and trailer.
                int linearizedState = 1;
                // Holds an xref offset that overrides the next startxref value. It is set from a
                // remembered stream position or from a skipped trailer's Prev.
                long pendingXrefOffset = 0L;
                // The trailer of a dropped linearized section; its ID, Info and Root fill gaps in
                // the next section's trailer.
                PdfObject skippedTrailer = null;
                while (token != null)
                {
                    if (token.StartsWith("%%EOF", StringComparison.Ordinal))
                    {
                        log.LogInfo("Find EOF in PDF.");
                        // Only the five marker characters are consumed; anything else on that line
                        // is seen by the next PeekNextToken.
                        ExpectKeyword(reader.ReadChars("%%EOF".Length), "%%EOF");
                        if (trailer == null)
                        {
                            throw new EngineException(3004, "Trailer is missing.");
                        }
                        // Entries are copied only when both trailers have the same form, both
                        // dictionaries or both streams, because the two forms keep entries in
                        // different places.
                        if (skippedTrailer != null && skippedTrailer.GetObjectType() == trailer.GetObjectType())
                        {
                            if (trailer.GetObjectType() == PdfObject.Dictionary)
                            {
                                if (!trailer.HasEntry("ID"))
                                {
                                    trailer.SetEntry("ID", skippedTrailer.GetEntry("ID"));
                                }
                                if (!trailer.HasEntry("Info"))
                                {
                                    trailer.SetEntry("Info", skippedTrailer.GetEntry("Info"));
                                }
                                if (!trailer.HasEntry("Root"))
                                {
                                    trailer.SetEntry("Root", skippedTrailer.GetEntry("Root"));
                                }
                            }
                            else
                            {
                                if (!trailer.HasStreamEntry("ID"))
                                {
                                    trailer.SetStreamEntry("ID", skippedTrailer.GetStreamEntry("ID"));
                                }
                                if (!trailer.HasStreamEntry("Info"))
                                {
                                    trailer.SetStreamEntry("Info", skippedTrailer.GetStreamEntry("Info"));
                                }
                                if (!trailer.HasStreamEntry("Root"))
                                {
                                    trailer.SetStreamEntry("Root", skippedTrailer.GetStreamEntry("Root"));
                                }
                            }
                            skippedTrailer = null;
                        }
                        // Only here is xrefEntries replaced, so the entries of a dropped
                        // linearized section carry over into the next committed section.
                        if (linearizedState == 1)
                        {
                            document._objectLists.Add(objects);
                            document._xrefEntryLists.Add(xrefEntries);
                            document._trailers.Add(trailer);
                            log.LogTrace("Add objects, free list and trailer to PDF.");
                            xrefEntries = new Core.ObjectList();
                        }
                        else
                        {
                            linearizedState = 1;
                            // The dropped trailer's Prev gives the offset that the next section's
                            // startxref will use instead of its own value.
                            pendingXrefOffset = (trailer.GetObjectType() == PdfObject.Dictionary) ? trailer.GetEntry("Prev").GetLong() : trailer.GetStreamEntry("Prev").GetLong();
                            skippedTrailer = trailer;
                            log.LogTrace("Skip objects to PDF.  But keep free list and trailer.");
                        }
                        trailer = null;
                        // Objects of the dropped section, such as the linearization dictionary,
                        // are discarded here because they were never added to the document.
                        objects = new Core.ObjectList();
                    }
                    else if (token.EndsWith("obj", StringComparison.Ordinal))
                    {
                        // In state 2 the object after the linearization dictionary is taken as the
                        // first-page cross-reference stream. Its start position becomes the
                        // pending xref offset.
                        if (linearizedState == 2)
                        {
                            pendingXrefOffset = reader.GetPosition();
                        }
                        // PeekNextToken rewound the reader, so ReadObject starts at the "number
                        // generation obj" line.
                        PdfObject indirectObject = PdfObject.ReadObject(reader, log);
                        if (linearizedState > 3)
                        {
                            throw new EngineException(3004, "Invalid linearized PDF document structure.");
                        }
                        if (linearizedState == 2)
                        {
                            linearizedState = 3;
                        }
                        else if (indirectObject.GetObjectType() == PdfObject.Dictionary && indirectObject.HasEntry("Linearized"))
                        {
                            linearizedState = 2;
                            log.LogDebug("Find Linearization parameter dictionary.");
                        }
                        objects.Add(indirectObject);
                    }
                    else if (token.Equals("xref"))
                    {
                        log.LogDebug("Starting to read the Cross-Reference table.");
                        log.LogTrace("Current file pointer is " + reader.GetPosition() + ".");
                        ExpectKeyword(PdfConvert.TrimPdfWhitespace(reader.ReadLine()), "xref");
                        string line;
                        do
                        {
                            line = PdfConvert.TrimPdfWhitespace(reader.ReadLine());
                            if (line == null)
                            {
                                throw new EngineException(3004, "Invalid Cross-Reference table.");
                            }
                            log.LogTrace("Read xref line: " + line + ".");
                            string[] fields = StringUtil.Split(line, "\t\n\f\r \0", true);
                            if (fields == null || fields.Length != 2)
                            {
                                throw new EngineException(3004, "Invalid Cross-Reference subsection. Data is " + line + ".");
                            }
                            int objectNumber = PdfConvert.ParseInt(fields[0], 0);
                            // A count that fails to parse defaults to 1 and a start that fails to
                            // parse defaults to 0.
                            int entryCount = PdfConvert.ParseInt(fields[1], 1);
                            log.LogDebug("Find subsection of xref. Starting to read it.");
                            log.LogTrace("Index is " + objectNumber + ", count is " + entryCount + ".");
                            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
                            {
                                line = PdfConvert.TrimPdfWhitespace(reader.ReadLine());
                                log.LogTrace("Read xref line: " + line + ".");
                                fields = StringUtil.Split(line, "\t\n\f\r \0", true);
                                if (fields == null || fields.Length != 3)
                                {
                                    throw new EngineException(3004, "Invalid Cross-Reference entry.");
                                }
                                // Any third field other than "n" is treated as type 0, free; the
                                // first field becomes Position and the second the generation.
                                XrefEntry entry = new XrefEntry(objectNumber, PdfConvert.ParseLong(fields[0], 0), PdfConvert.ParseInt(fields[1], 0), !fields[2].Equals("n") ? 0 : 1);
                                log.LogTrace("xref entry: " + entry + ".");
                                if (entry.IsFree())
                                {
                                    log.LogDebug("Empty object found in Cross Reference table.");
                                    ReplaceEntry(xrefEntries, entry);
                                }
                                objectNumber++;
                            }
                            log.LogDebug("Finish read subsection of xref.");
                            token = PeekNextToken(reader);
                        } while (token != null && !token.Equals("trailer") && !token.Equals("startxref") && !token.Equals("%%EOF"));
                    }
                    else if (token.Equals("trailer"))
                    {
                        log.LogDebug("Starting to read the trailer object.");
                        ExpectKeyword(PdfConvert.TrimPdfWhitespace(reader.ReadLine()), "trailer");
                        trailer = PdfObject.ReadObject(reader, log);
                        log.LogDebug("Finish read trailer object.");
                        // A trailer dictionary right after the linearization dictionary is the
                        // first-page trailer and completes the first-page cross-reference data.
                        if (linearizedState == 2)
                        {
                            linearizedState = 3;
                        }
                    }
                    else if (token.Equals("startxref"))
                    {
                        // Reaching startxref while still in state 2 means the linearization
                        // dictionary was not followed by its first-page cross-reference data.
                        if (linearizedState != 1 && linearizedState != 3)
                        {
                            throw new EngineException(3004, "Invalid linearized PDF document structure.  Cannot find first-page cross-reference table and trailer.");
                        }
                        ExpectKeyword(PdfConvert.TrimPdfWhitespace(reader.ReadLine()), "startxref");
                        // An offset that fails to parse becomes -1.
                        long xrefOffset = PdfConvert.ParseLong(reader.ReadLine(), -1L);
                        log.LogDebug("Find xref offset " + xrefOffset + ".");
                        if (pendingXrefOffset != 0L)
                        {
                            xrefOffset = pendingXrefOffset;
                            log.LogDebug("Change xref offset to " + xrefOffset + ".");
                            pendingXrefOffset = 0L;
                        }
                        // No trailer dictionary in this section means the cross-reference data is
                        // a stream at the given offset, and that stream object becomes the
                        // trailer.
                        if (trailer == null)
                        {
                            trailer = ReadXrefStream(document, xrefOffset, objects, xrefEntries, document._objectLists, reader, log);
                        }
                        else if (GetXrefType(trailer) == 3)
                        {
                            log.LogDebug("Find compatibility Cross-Reference Stream.");
                            xrefOffset = trailer.GetEntry("XRefStm").GetInt();
                            log.LogDebug("The Cross-Reference Stream offset is " + xrefOffset + ".");
                            PdfObject xrefStream = ReadXrefStream(document, xrefOffset, objects, xrefEntries, document._objectLists, reader, log);
                            trailer.SetEntry("XRefStm", xrefStream);
                        }
                    }
                    else
                    {
                        // Handles an object header with more on the same line. For example, "12 0
                        // obj <<" gives objIndex 4 and is cut to "12 0 obj". It then splits into
                        // three parts ending in "obj", so continue re-runs the loop without
                        // consuming the line. The truncated token then takes the obj branch.
                        int objIndex = token.IndexOf(" obj", StringComparison.Ordinal);
                        if (objIndex >= 3)
                        {
                            token = StringUtil.SubstringRange(token, 0, objIndex + "obj".Length + 1);
                            string[] parts = StringUtil.Split(token, " ", true);
                            if (parts != null && parts.Length == 3 && "obj".Equals(parts[2]))
                            {
                                continue;
                            }
                        }
                        // Any other line is consumed and only logged.
                        log.LogDebug("Found unknown token: " + reader.ReadLine() + ".");
                    }
                    token = PeekNextToken(reader);
                }
                // At least one section must have been committed by a %%EOF with its trailer.
                if (document._objectLists.GetSize() <= 0 || document._trailers.GetSize() <= 0 || document._xrefEntryLists.GetSize() <= 0)
                {
                    throw new EngineException(3004, "Incomplete PDF file.");
                }

                log.LogDebug("Starting to find the root object.");
                // The newest trailer decides the catalog, so Root changed by an incremental update
                // takes effect.
                trailer = (PdfObject)document._trailers.ElementAt(document._trailers.GetSize() - 1);
                PdfObject rootReference = null;
                if (GetXrefType(trailer) == 2)
                {
                    rootReference = trailer.GetStreamEntry("Root");
                }
                else
                {
                    rootReference = trailer.GetEntry("Root");
                }
                if (rootReference == null)
                {
                    throw new EngineException(3004, "Root is required in trailer.");
                }
                log.LogDebug("Find root id " + rootReference.GetRefObjectNumber() + " " + rootReference.GetRefGeneration() + " R.");
                // The catalog may live in an object stream, in which case this call unpacks it.
                document._root = document.FindObject(rootReference.GetRefObjectNumber(), rootReference.GetRefGeneration(), log);
                if (document._root == null)
                {
                    throw new EngineException(3004, "Cannot find root object.");
                }
                log.LogDebug("Find root object.");
                log.LogObject("Root", document._root);
                // Runs only after every section is loaded, because a Length entry may refer to an
                // object defined later in the file.
                FixStreamLengths(document, log);
            }
            finally
            {
                log.LogDebug("File is closed.");
            }
            log.LogInfo("Finished reading the PDF file.");
            return document;

        }

        /// <summary>
        /// Writes the header and then, for each section in order, its objects, its cross-reference
        /// table or stream, its trailer, startxref and %%EOF. Each section's cross-reference data
        /// gets a Prev pointing at the previous section's xref offset. Trailers and xref streams
        /// are changed in place as they are written.
        /// </summary>
        public static void Write(PdfDocument document, CountingWriter writer, IMessageSink log)
        {
            log.LogInfo("Starting to write the PDF file.");
            log.LogDebug("Starting write PDF File Header.");
            log.LogInfo("PDF version is " + document._version + ".");
            writer.WriteString("%PDF-");
            // A stored version of 17 is written as "1.7".
            writer.WriteInt(document._version / 10).WriteString(".").WriteInt(document._version % 10).WriteLineBreak();
            if (document._binaryComment != null && document._binaryComment.GetLength() > 0)
            {
                log.LogDebug("Starting write PDF Binary Comments.");
                writer.WriteString("%");
                writer.WriteBytes(document._binaryComment.ToArray()).WriteLineBreak();
            }
            if (document._objectLists == null)
            {
                throw new EngineException(3001, "Object lists is null. Should not happen.");
            }
            long previousXrefOffset = 0L;
            for (int sectionIndex = 0; sectionIndex < document._objectLists.GetSize(); sectionIndex++)
            {
                PdfObject trailer = (PdfObject)document._trailers.ElementAt(sectionIndex);
                int xrefType = GetXrefType(trailer);
                log.LogDebug("Cross-Reference Type: " + PdfConvert.GetModeName(xrefType) + ".");
                // Type 0 means the trailer is neither a dictionary nor a stream of Type XRef, so
                // there is no way to emit cross-reference data.
                if (xrefType == 0)
                {
                    throw new EngineException(3001, "Unknown Cross-Reference type.");
                }
                PdfObject xrefStream = null;
                if (xrefType == 2)
                {
                    xrefStream = trailer;
                }
                else if (xrefType == 3)
                {
                    // For a hybrid trailer, XRefStm must still hold the stream object that Read
                    // put there.
                    xrefStream = trailer.GetEntry("XRefStm");
                }
                if (xrefStream == null && (xrefType == 2 || xrefType == 3))
                {
                    throw new EngineException(3001, "Cross-Reference Stream object must not be null.");
                }
                Core.ObjectList objects = (Core.ObjectList)document._objectLists.ElementAt(sectionIndex);
                log.LogDebug("Starting write indirect objects.");
                Core.ObjectList writtenEntries = new Core.ObjectList();
                for (int objectIndex = 0; objectIndex < objects.GetSize(); objectIndex++)
                {
                    if (objects.ElementAt(objectIndex) != null)
                    {
                        PdfObject indirectObject = (PdfObject)objects.ElementAt(objectIndex);
                        if (!indirectObject.IsIndirect())
                        {
                            throw new EngineException(3001, "Object is not indirect object.");
                        }
                        // The cross-reference stream is skipped here and written after its entry
                        // data is known. It therefore gets no entry of its own.
                        if (indirectObject == xrefStream)
                        {
                            log.LogDebug("Skip Cross-Reference Stream object.");
                        }
                        else
                        {
                            // The byte count before writing is the object's start offset, recorded
                            // as an in-use entry.
                            writtenEntries.Add(new XrefEntry(indirectObject.GetObjectNumber(), writer.GetBytesWritten(), indirectObject.GetGenerationNumber(), 1));
                            PdfObject.WriteObject(indirectObject, writer, log);
                        }
                    }
                }
                log.LogDebug("Finished writing the indirect objects.");
                log.LogDebug("Starting to write the Cross-Reference table.");
                // The start of the table or stream, which startxref and the next section's Prev
                // point to.
                long xrefOffset = writer.GetBytesWritten();
                // Fixed widths of 1, 4 and 2 bytes allow offsets up to 4294967295 and generations
                // up to 65535 in stream entries.
                int typeWidth = 1;
                int offsetWidth = 4;
                int generationWidth = 2;
                if (xrefStream != null)
                {
                    // The entry data is rebuilt from scratch, so any filter and decode parameters
                    // of the data that was read no longer apply.
                    xrefStream.RemoveStreamEntry("Filter");
                    xrefStream.RemoveStreamEntry("DecodeParms");
                }
                else
                {
                    writer.WriteString("xref").WriteLineBreak();
                }
                ByteBuffer entryData = new ByteBuffer();
                int size = 0;
                // Both lists must be in object-number order for the merge walk below.
                SortByObjectNumber(writtenEntries);
                log.LogTrace("Sort xref list. Count is " + writtenEntries.GetSize() + ".");
                Core.ObjectList storedEntries = (Core.ObjectList)document._xrefEntryLists.ElementAt(sectionIndex);
                if (storedEntries == null)
                {
                    storedEntries = new Core.ObjectList();
                }
                SortByObjectNumber(storedEntries);
                log.LogTrace("Sort free list. Count is " + storedEntries.GetSize() + ".");
                Core.ObjectList indexArray = new Core.ObjectList();
                // An empty section still gets the head entry for object 0: generation 65535 in a
                // table, 0 in a stream.
                if (writtenEntries.GetSize() <= 0 && storedEntries.GetSize() <= 0)
                {
                    log.LogTrace("Empty xref and free lists.");
                    if (xrefStream != null)
                    {
                        indexArray.Add(PdfObject.CreateInteger(0));
                        indexArray.Add(PdfObject.CreateInteger(1));
                        entryData.WriteBytes(new XrefEntry(0, 0L, 0, 0).Encode(typeWidth, offsetWidth, generationWidth));
                    }
                    else
                    {
                        writer.WriteString("0 1").WriteLineBreak();
                        writer.WriteString(new XrefEntry(0, 0L, 65535, 0).ToXrefLine());
                    }
                    size = 1;
                }
                else
                {
                    // Walks object numbers upward from 0. For each number it takes a stored free
                    // or compressed entry first, then a written entry, and for object 0 a
                    // synthesized free entry. A number with no entry ends the current subsection.
                    // For example, objects 0, 1, 2 and 5 give subsections "0 3" and "5 1" and a
                    // size of 6.
                    int writtenIndex = 0;
                    int storedIndex = 0;
                    int subsectionStart = 0;
                    int subsectionCount = 0;
                    int objectNumber;
                    for (objectNumber = 0; writtenIndex < writtenEntries.GetSize() || storedIndex < storedEntries.GetSize(); objectNumber++)
                    {
                        XrefEntry entry = null;
                        if (storedIndex < storedEntries.GetSize())
                        {
                            XrefEntry stored = (XrefEntry)storedEntries.ElementAt(storedIndex);
                            if (stored.ObjectNumber == objectNumber)
                            {
                                entry = stored;
                                storedIndex++;
                                // A free entry's Position is set to the object number of the next
                                // stored entry, linking the free entries into a chain. The last
                                // stored entry keeps its Position.
                                if (entry.IsFree() && storedIndex < storedEntries.GetSize())
                                {
                                    entry.Position = ((XrefEntry)storedEntries.ElementAt(storedIndex)).ObjectNumber;
                                }
                            }
                        }
                        if (entry == null && writtenIndex < writtenEntries.GetSize() && ((XrefEntry)writtenEntries.ElementAt(writtenIndex)).ObjectNumber == objectNumber)
                        {
                            entry = (XrefEntry)writtenEntries.ElementAt(writtenIndex++);
                        }
                        if (entry == null && objectNumber == 0)
                        {
                            // Object 0 is always emitted as the head of the free chain when
                            // nothing else claims it.
                            entry = new XrefEntry(0, 0L, (xrefType != 2) ? 65535 : 0, 0);
                        }
                        if (entry == null)
                        {
                            // A table writes each subsection header and its buffered lines as soon
                            // as the subsection closes; a stream only records the start and count
                            // in Index and keeps appending bytes.
                            if (subsectionCount > 0)
                            {
                                if (xrefStream != null)
                                {
                                    indexArray.Add(PdfObject.CreateInteger(subsectionStart));
                                    indexArray.Add(PdfObject.CreateInteger(subsectionCount));
                                }
                                else
                                {
                                    writer.WriteInt(subsectionStart).WriteSpace().WriteInt(subsectionCount).WriteLineBreak();
                                    writer.WriteString(entryData.ToText());
                                    entryData.Clear();
                                }
                            }
                            // The next subsection can start no earlier than the number after the
                            // gap; consecutive gaps just move the start forward without writing
                            // anything.
                            subsectionStart = objectNumber + 1;
                            subsectionCount = 0;
                        }
                        else
                        {
                            if (xrefStream != null)
                            {
                                entryData.WriteBytes(entry.Encode(typeWidth, offsetWidth, generationWidth));
                            }
                            else
                            {
                                entryData.AppendString(entry.ToXrefLine());
                            }
                            subsectionCount++;
                        }
                    }
                    if (subsectionCount > 0)
                    {
                        if (xrefStream != null)
                        {
                            indexArray.Add(PdfObject.CreateInteger(subsectionStart));
                            indexArray.Add(PdfObject.CreateInteger(subsectionCount));
                        }
                        else
                        {
                            writer.WriteInt(subsectionStart).WriteSpace().WriteInt(subsectionCount).WriteLineBreak();
                            writer.WriteString(entryData.ToText());
                        }
                    }
                    // The last loop pass always adds an entry, so this is one past the highest
                    // object number written.
                    size = subsectionStart + subsectionCount;
                }
                log.LogDebug("Finish writing subsection of xref.");

                if (xrefStream != null)
                {
                    log.LogDebug("Starting to write Cross-Reference object.");
                    // All subsections' entry bytes become the stream's data, and W, Index, Size
                    // and Prev describe how to read them.
                    xrefStream.SetFlateData(entryData.ToArray());
                    Core.ObjectList widths = new Core.ObjectList();
                    widths.Add(PdfObject.CreateInteger(typeWidth));
                    widths.Add(PdfObject.CreateInteger(offsetWidth));
                    widths.Add(PdfObject.CreateInteger(generationWidth));
                    xrefStream.SetStreamEntry("W", PdfObject.CreateArray(widths));
                    if (previousXrefOffset != 0L)
                    {
                        xrefStream.SetStreamEntry("Prev", PdfObject.CreateInteger((int)previousXrefOffset));
                    }
                    xrefStream.SetStreamEntry("Index", PdfObject.CreateArray(indexArray));
                    xrefStream.SetStreamEntry("Size", PdfObject.CreateInteger(size + 1));
                    PdfObject.WriteObject(xrefStream, writer, log);
                    log.LogDebug("Finish writing Cross-Reference object.");
                }
                if (xrefType == 3)
                {
                    // The hybrid trailer's XRefStm becomes the stream's byte offset, so after this
                    // the trailer no longer holds the stream object. An empty "0 0" table follows,
                    // and its offset is what startxref gives.
                    trailer.SetEntry("XRefStm", PdfObject.CreateInteger((int)xrefOffset));
                    xrefOffset = writer.GetBytesWritten();
                    writer.WriteString("xref").WriteLineBreak().WriteString("0 0").WriteLineBreak();
                }
                if (xrefType == 1 || xrefType == 3)
                {
                    log.LogDebug("Starting to write trailer object.");
                    writer.WriteString("trailer").WriteLineBreak();
                    if (previousXrefOffset != 0L)
                    {
                        // Prev and Size are written into the stored trailer itself, so the
                        // document's trailer keeps these values after Write.
                        trailer.SetEntry("Prev", PdfObject.CreateInteger((int)previousXrefOffset));
                    }
                    trailer.SetEntry("Size", PdfObject.CreateInteger(size));
                    PdfObject.WriteObject(trailer, writer, log);
                    log.LogDebug("Finish writing trailer object.");
                }
                writer.WriteLineBreak();
                log.LogDebug("Starting to write xref offset " + xrefOffset + ".");
                writer.WriteString("startxref").WriteLineBreak();
                writer.WriteLong(xrefOffset).WriteLineBreak();
                // Chains this section's cross-reference offset into the next section's Prev.
                previousXrefOffset = xrefOffset;
                log.LogInfo("Writing EOF footer.");
                writer.WriteString("%%EOF").WriteLineBreak();
            }
            log.LogInfo("Finished writing the PDF template.");
        }

        /// <summary>
        /// Keeps at most one entry per object number. An existing entry with the same number is
        /// removed and the new one appended at the end, so list order is not numeric until
        /// SortByObjectNumber runs.
        /// </summary>
        private static void ReplaceEntry(Core.ObjectList entries, XrefEntry entry)
        {
            if (entries == null || entry == null)
            {
                return;
            }
            for (int entryIndex = 0; entryIndex < entries.GetSize(); entryIndex++)
            {
                if (((XrefEntry)entries.ElementAt(entryIndex)).ObjectNumber == entry.ObjectNumber)
                {
                    entries.RemoveElementAt(entryIndex);
                    break;
                }
            }
            entries.Add(entry);
        }

        /// <summary>
        /// Parses the cross-reference stream at the given offset and returns the copy already held
        /// in the section lists. The copy in the current section is used if present; otherwise one
        /// is moved there from an earlier section. Free and compressed entries are recorded in
        /// xrefEntries. The reader position is restored afterwards so the sequential scan continues
        /// where it was.
        /// </summary>
        private static PdfObject ReadXrefStream(PdfDocument document, long offset, Core.ObjectList objects, Core.ObjectList xrefEntries, Core.ObjectList objectLists, FileTextReader reader, IMessageSink log)
        {
            PdfObject xrefStream = null;
            log.LogDebug("Finding Cross-Reference Stream.");
            long savedPosition = reader.GetPosition();
            try
            {
                reader.Seek(offset);
                // This parse is used only to learn the stream's number and generation. The object
                // itself is then replaced by the copy the sequential scan already collected, so
                // Write can recognise it by reference.
                xrefStream = PdfObject.ReadObject(reader, log);
                if (GetXrefType(xrefStream) != 2)
                {
                    throw new EngineException(3004, "Invalid Cross-Reference Stream.");
                }
                int streamObjectNumber = xrefStream.GetObjectNumber();
                int streamGeneration = xrefStream.GetGenerationNumber();
                xrefStream = FindObjectInList(objects, streamObjectNumber, streamGeneration);
                if (GetXrefType(xrefStream) != 2)
                {
                    for (int listIndex = objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
                    {
                        Core.ObjectList earlierObjects = (Core.ObjectList)objectLists.ElementAt(listIndex);
                        if (earlierObjects != null)
                        {
                            xrefStream = FindObjectInList(earlierObjects, streamObjectNumber, streamGeneration);
                            if (GetXrefType(xrefStream) == 2)
                            {
                                // Moving the stream into the current section keeps it with the
                                // trailer it belongs to, so Write skips it there and writes it
                                // after its entries.
                                earlierObjects.Remove(xrefStream);
                                objects.Add(xrefStream);
                                break;
                            }
                        }
                    }
                }
                if (GetXrefType(xrefStream) != 2)
                {
                    throw new EngineException(3004, "Invalid Cross-Reference Stream.");
                }
                log.LogDebug("Found Cross-Reference Stream.");
                log.LogObject("Cross-Reference Stream", xrefStream);
                int typeWidth = 1;
                int offsetWidth = 2;
                int generationWidth = 1;
                // Widths fall back to 1, 2 and 1 bytes when W is missing, has fewer than three
                // items, or cannot be read.
                PdfObject widths = xrefStream.GetStreamEntry("W");
                if (widths != null && widths.GetObjectType() == PdfObject.Array && widths.GetItemCount() >= 3)
                {
                    try
                    {
                        typeWidth = widths.GetItem(0).GetInt();
                        offsetWidth = widths.GetItem(1).GetInt();
                        generationWidth = widths.GetItem(2).GetInt();
                    }
                    catch (Exception)
                    {
                    }
                    // Negative widths, or widths that add up to zero, would make the entry size
                    // unusable, so they also fall back to the defaults.
                    if (typeWidth < 0 || offsetWidth < 0 || generationWidth < 0 || typeWidth + offsetWidth + generationWidth <= 0)
                    {
                        typeWidth = 1;
                        offsetWidth = 2;
                        generationWidth = 1;
                    }
                }
                log.LogTrace("Stream xref fields lengths: " + typeWidth + ", " + offsetWidth + ", " + generationWidth + ".");
                log.LogDebug("Starting parse stream xref.");
                PdfObject index = xrefStream.GetStreamEntry("Index");
                // An Index that is not an array or has an odd item count is ignored, and entries
                // are then numbered from 0.
                if (index != null && (index.GetObjectType() != PdfObject.Array || index.GetItemCount() % 2 != 0))
                {
                    index = null;
                    log.LogInfo("Skip incorrect Index array of Stream xref.");
                }
                int objectNumber = 0;
                int subsectionEnd = 0;
                int indexPosition = 0;
                byte[] data = xrefStream.DecodeStreamData(document, log);
                int dataPosition = 0;
                int entryWidth = typeWidth + offsetWidth + generationWidth;
                // Stops when less than one full entry remains in the decoded data.
                while (data != null && dataPosition + entryWidth <= data.Length)
                {
                    // Each Index pair starts a new run of numbers. For example, [0 3 10 2] numbers
                    // the entries 0, 1, 2, 10 and 11. Once the pairs are used up, any remaining
                    // data is ignored.
                    if (index != null && objectNumber >= subsectionEnd)
                    {
                        if (indexPosition + 1 >= index.GetItemCount())
                        {
                            break;
                        }
                        objectNumber = index.GetItem(indexPosition++).GetInt();
                        subsectionEnd = objectNumber + index.GetItem(indexPosition++).GetInt();
                    }
                    // With a type width of 0 the type is taken as 1 (in use) here.
                    int type = 1;
                    if (typeWidth > 0)
                    {
                        type = StringUtil.ReadBigEndianInt(data, dataPosition, typeWidth);
                        dataPosition += typeWidth;
                    }
                    int field2 = StringUtil.ReadBigEndianInt(data, dataPosition, offsetWidth);
                    dataPosition += offsetWidth;
                    int field3 = StringUtil.ReadBigEndianInt(data, dataPosition, generationWidth);
                    dataPosition += generationWidth;
                    // For a compressed entry the second field is the containing stream's number,
                    // which FindObject later reads from Position; the third field is stored in the
                    // generation slot.
                    XrefEntry entry = new XrefEntry(objectNumber, field2, field3, type);
                    log.LogTrace("xref entry: " + entry + ".");
                    // In-use entries are not kept, because their objects were already read by the
                    // sequential scan.
                    if (entry.IsFree())
                    {
                        log.LogDebug("Empty object found in Cross Reference table.");
                        ReplaceEntry(xrefEntries, entry);
                    }
                    else if (entry.IsCompressed())
                    {
                        // Moves the containing object stream into the current section when an
                        // earlier section holds it, so FindObject can later unpack it.
                        PdfObject objectStream = FindObjectInList(objects, (int)entry.Position, 0);
                        if (objectStream == null)
                        {
                            for (int listIndex = objectLists.GetSize() - 1; listIndex >= 0; listIndex--)
                            {
                                Core.ObjectList earlierObjects = (Core.ObjectList)objectLists.ElementAt(listIndex);
                                if (earlierObjects != null)
                                {
                                    objectStream = FindObjectInList(earlierObjects, (int)entry.Position, 0);
                                    if (objectStream != null)
                                    {
                                        earlierObjects.Remove(objectStream);
                                        objects.Add(objectStream);
                                        break;
                                    }
                                }
                            }
                        }
                        log.LogDebug("Compressed object found in Cross Reference table.");
                        ReplaceEntry(xrefEntries, entry);
                    }
                    objectNumber++;
                }
            }
            finally
            {
                reader.Seek(savedPosition);
            }
            return xrefStream;
        }

        /// <summary>
        /// Sorts in place by object number using a bubble sort. Only strictly greater numbers are
        /// swapped, so entries with equal numbers keep their order.
        /// </summary>
        private static void SortByObjectNumber(Core.ObjectList entries)
        {
            if (entries == null || entries.GetSize() < 2)
            {
                return;
            }
            for (int pass = 0; pass < entries.GetSize(); pass++)
            {
                for (int position = 0; position < entries.GetSize() - pass - 1; position++)
                {
                    XrefEntry current = (XrefEntry)entries.ElementAt(position);
                    XrefEntry next = (XrefEntry)entries.ElementAt(position + 1);
                    if (current.ObjectNumber > next.ObjectNumber)
                    {
                        entries.SetElementAt(current, position + 1);
                        entries.SetElementAt(next, position);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 for a plain trailer dictionary and 3 for a dictionary with XRefStm. Returns 2
        /// for a stream whose Type is XRef (case-insensitive), and 0 for anything else, including
        /// null.
        /// </summary>
        private static int GetXrefType(PdfObject trailer)
        {
            if (trailer != null)
            {
                if (trailer.GetObjectType() == PdfObject.Dictionary)
                {
                    if (!trailer.HasEntry("XRefStm"))
                    {
                        return 1;
                    }
                    return 3;
                }
                if (trailer.GetObjectType() == PdfObject.Stream && StringUtil.EqualsIgnoreCase(trailer.GetStreamEntry("Type").GetTextValue(), "XRef"))
                {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the next non-blank line, trimmed, and rewinds the reader to that line's start so
        /// the caller can read it again. Blank lines before it are consumed, and the end of input
        /// returns null.
        /// </summary>
        private static string PeekNextToken(FileTextReader reader)
        {
            long position;
            string line;
            while (true)
            {
                position = reader.GetPosition();
                line = PdfConvert.TrimPdfWhitespace(reader.ReadLine());
                if (line == null)
                {
                    return null;
                }
                if (line.Length > 0)
                {
                    break;
                }
            }
            reader.Seek(position);
            return line;
        }

        /// <summary>
        /// Requires an exact ordinal match and throws code 3004 otherwise; an empty expected
        /// keyword skips the check.
        /// </summary>
        private static void ExpectKeyword(string actual, string expected)
        {
            if (StringUtil.IsEmpty(expected))
            {
                return;
            }
            if (actual == null || !expected.Equals(actual))
            {
                throw new EngineException(3004, "Expect keyword is " + expected + " but is " + actual + ".");
            }
        }

        /// <summary>
        /// A linear scan that returns the first match in list order. Object number 0 or less and
        /// negative generations never match.
        /// </summary>
        private static PdfObject FindObjectInList(Core.ObjectList objects, int objectNumber, int generation)
        {
            if (objects == null || objects.GetSize() <= 0)
            {
                return null;
            }
            if (objectNumber <= 0 || generation < 0)
            {
                return null;
            }
            for (int objectIndex = 0; objectIndex < objects.GetSize(); objectIndex++)
            {
                PdfObject candidate = (PdfObject)objects.ElementAt(objectIndex);
                if (candidate.IsIndirect() && candidate.GetObjectNumber() == objectNumber && candidate.GetGenerationNumber() == generation)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// For every stream with a Length entry, resolves Length through any reference and cuts the
        /// stream's data to that many bytes.
        /// </summary>
        private static void FixStreamLengths(PdfDocument document, IMessageSink log)
        {
            for (int listIndex = 0; listIndex < document._objectLists.GetSize(); listIndex++)
            {
                Core.ObjectList objects = (Core.ObjectList)document._objectLists.ElementAt(listIndex);
                for (int objectIndex = 0; objectIndex < objects.GetSize(); objectIndex++)
                {
                    if (objects.ElementAt(objectIndex) != null)
                    {
                        PdfObject stream = (PdfObject)objects.ElementAt(objectIndex);
                        if (stream.GetObjectType() == PdfObject.Stream && stream.HasStreamEntry("Length"))
                        {
                            long length = document.ResolveReference(stream.GetStreamEntry("Length"), log).GetLong();
                            stream.TruncateData(length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kept in tenths; 17 is written as "1.7" for documents not produced by Read.
        /// </summary>
        private int _version = 17;

        /// <summary>
        /// Bytes of the comment line after the header, written back after a "%".
        /// </summary>
        private ByteBuffer _binaryComment = new ByteBuffer();

        /// <summary>
        /// One object list per section, oldest first; index i matches index i of _xrefEntryLists
        /// and _trailers.
        /// </summary>
        private Core.ObjectList _objectLists = new Core.ObjectList();

        /// <summary>
        /// For each section, the free and compressed entries only; FindObject removes compressed
        /// entries once their objects are extracted.
        /// </summary>
        private Core.ObjectList _xrefEntryLists = new Core.ObjectList();

        /// <summary>
        /// For each section, the trailer dictionary or the cross-reference stream that serves as
        /// its trailer.
        /// </summary>
        private Core.ObjectList _trailers = new Core.ObjectList();

        /// <summary>
        /// -1 means the highest object number has not been computed yet.
        /// </summary>
        private int _lastObjectNumber = -1;

        /// <summary>
        /// Maps "number generation" keys to objects added through AddIndirectObject; entries are
        /// removed by RemoveObjectEntry.
        /// </summary>
        private System.Collections.Hashtable _objectCache = new System.Collections.Hashtable();

        /// <summary>
        /// Maps font names without their leading slash to font dictionaries found by FindFont;
        /// nothing removes entries.
        /// </summary>
        private System.Collections.Hashtable _fontCache = new System.Collections.Hashtable();
    }
}
