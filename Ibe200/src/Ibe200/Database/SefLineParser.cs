/*
 * Turns the bodies of definition-file lines into in-memory objects: element value ranges, code
 * sets with their items and constraints, composites and segments built from bracketed element
 * references, message sets with nested repeat groups, column specs and text entries. Each public
 * method reads from a Tokenizer the caller passes in, except ParseColumns, which builds its own
 * from a string. Methods that recurse or hand work to item parsers share their cursor and counters
 * through one-element arrays (token, ordinal, position, step). A callee can therefore advance the
 * current token or a running count, and the caller sees the new value after it returns. The token
 * a callee leaves in token[0] is the one the caller's loop tests next, so the order of reads
 * between caller and callee must be kept.
 */
using System;
using Hl7Utilities = Ibe200.Database.Hl7Utilities;

namespace Ibe200.Database
{
	/// <summary>EDIFile parser</summary>
	internal class SefLineParser
	{
        /// <summary>
        /// Form: number=type,min,max. The lengths are parsed before the empty check, so an empty
        /// value reaches ParseInt first.
        /// </summary>
        public static ValueRange ParseElement(Tokenizer tokenizer)
		{
			string number = tokenizer.ReadUntil('=');
			tokenizer.RequireNotEmpty(number, "Element number");
			string dataType = tokenizer.ReadToken();
			tokenizer.RequireNotEmpty(dataType, "Element data type");
			tokenizer.ExpectValue(tokenizer.ReadToken(), ",");
			string minText = tokenizer.ReadToken();
			int minLength = Hl7Utilities.ParseInt(minText);
			tokenizer.RequireNotEmpty(minText, "Element min length");
			tokenizer.ExpectValue(tokenizer.ReadToken(), ",");
			string maxText = tokenizer.ReadToken();
			int maxLength = Hl7Utilities.ParseInt(maxText);
			tokenizer.RequireNotEmpty(maxText, "Element max length");
			// For "E1=AN,1,35" this builds a range with number E1, type AN, min 1 and max 35.
			return new ValueRange(number, dataType, minLength, maxLength);
		}
		
		/// <summary>
		/// Names after "=" run until an empty token or "%"; "a:b" pairs are kept as one name. Each
		/// bracketed item then gets an id: explicit ids are kept and later implicit ones continue
		/// after them, e.g. (5) then two bare items gives 5, 6, 7.
		/// </summary>
		public static FieldGroup ParseCodeSet(Tokenizer tokenizer)
		{
			string number = tokenizer.ReadToken();
			tokenizer.RequireNotEmpty(number, "Element number");
			tokenizer.ExpectValue(tokenizer.ReadToken(), "=");
			string next = null;
			FieldGroup codeSet = new FieldGroup(number);
			// Each pass reads one name and then one more token, and that second token decides what
			// happens next.
			while (true)
			{
				string name = tokenizer.ReadToken();
				if (name.Length <= 0 || name.Equals("%"))
				{
					break;
				}
				// An empty or "%" token adds the name and ends the list. A ":" joins the pair. Any
				// other token is consumed as a separator.
				next = tokenizer.ReadToken();
				if (Hl7Utilities.IsNullOrEmpty(next) || Hl7Utilities.EqualsNullSafe(next, "%"))
				{
					codeSet.AddName(name);
					break;
				}
				else if (Hl7Utilities.EqualsNullSafe(next, ":"))
				{
					next = tokenizer.ReadToken();
					codeSet.AddName(name + ":" + next);
					// Discards the token after the joined pair, so for "A:B,C" the "," is dropped
					// and C is read as the next name.
					tokenizer.ReadToken();
				}
				else
				{
					// The separator in next has already been consumed here, so "A,B%" adds A and
					// then B before stopping at "%".
					codeSet.AddName(name);
				}
			}
			// Array wrapper lets ParseCodeSetItem advance the shared current token.
			var token = new string[]{tokenizer.ReadToken()};
			// Counter for items without an explicit id; it starts at 1.
			var nextId = 1;
			// ParseCodeSetItem leaves the token after its item and constraints in token[0], so
			// this loop ends when that token is empty.
			while (token[0].Length > 0)
			{
				ElementGroup2 item = ParseCodeSetItem(tokenizer, token);
				// The code treats id 0 as "no (id) given".
				if (item.GetId() == (0))
				{
					item.SetId(nextId);
					++nextId;
				}
				else
				{
					nextId = item.GetId() + 1;
				}
				codeSet.AddChild(item);
			}
			return codeSet;
		}
		
		/// <summary>
		/// Parses one [ ... ] item: optional (id), names inside or outside braces, "*" for
		/// exclusive, "-" to start excluded names, "#n" for a parent id, and "a-b" or "a:b" ranges
		/// joined into one name. Following "+" clauses become constraints.
		/// </summary>
		public static ElementGroup2 ParseCodeSetItem(Tokenizer tokenizer, string[] token)
		{
			ElementGroup2 group = new ElementGroup2();
			// token[0] must already hold the "[" read by the caller.
			tokenizer.ExpectValue(token[0], "[");
			token[0] = tokenizer.ReadToken();
			if (tokenizer.MatchesValue(token[0], "("))
			{
				token[0] = tokenizer.ReadToken();
				group.SetId(Hl7Utilities.ParseInt(token[0]));
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], ")");
				token[0] = tokenizer.ReadToken();
			}
			// inBraces is passed to AddName for each name and is toggled by "{" and "}". Once a
			// standalone "-" sets excluding, it stays set for the rest of this item, so every
			// later name goes to the excluded list.
			bool inBraces = false;
			bool excluding = false;
			while (token[0].Length > 0)
			{
				if (tokenizer.MatchesValue(token[0], "]"))
				{
					break;
				}
				if (tokenizer.MatchesValue(token[0], "{"))
				{
					inBraces = true;
				}
				else if (tokenizer.MatchesValue(token[0], "}"))
				{
					inBraces = false;
				}
				else
				{
					string next;
					if (tokenizer.MatchesValue(token[0], "*"))
					{
						group.SetExclusive(true);
						// The peeked token is not consumed, so the loop reads and handles it as a
						// normal token on its next pass.
						next = tokenizer.PeekToken();
						// Contains checks whether the peeked token is a substring of "-[#", so an
						// empty token also matches.
						if ("-[#".Contains(next))
						{
							tokenizer.ThrowError("Failed to parse CodeSet.");
						}
					}
					else
					{
						// A "-" standing as its own token here starts exclusion. A "-" right after
						// a name never reaches this point, because the range check below consumes
						// it.
						if (tokenizer.MatchesValue(token[0], "-"))
						{
							excluding = true;
							next = tokenizer.PeekToken();
							if (tokenizer.IsMultiToken(next))
							{
								// continue skips the read at the loop's end, because the name
								// after "-" is already in token[0].
								token[0] = tokenizer.ReadToken();
								continue;
							}
							tokenizer.ThrowError("Failed to parse CodeSet.");
							break;
						}
						// Commas between names are read and ignored.
						if (!tokenizer.MatchesValue(token[0], ","))
						{
							if (tokenizer.MatchesValue(token[0], "#"))
							{
								token[0] = tokenizer.ReadToken();
								group.SetParentId(Hl7Utilities.ParseInt(token[0]));
							}
							else if (tokenizer.MatchesValue(token[0], "|"))
							{
								tokenizer.ThrowError("Failed to parse CodeSet.'|' is not supported.");
							}
							else
							{
								// Range form: the tokens "A", "-" and "Z" are joined into the
								// single name "A-Z", and a ":" is joined the same way.
								next = tokenizer.PeekToken();
								if (tokenizer.MatchesValue(next, "-") || tokenizer.MatchesValue(next, ":"))
								{
									tokenizer.ReadToken();
									string rangeEnd = tokenizer.ReadToken();
									if (!tokenizer.IsMultiToken(rangeEnd))
									{
										tokenizer.ThrowError("Failed to parse CodeSet.");
									}
									token[0] = token[0] + next + rangeEnd;
								}
								if (excluding)
								{
									group.AddExcludedName(token[0]);
								}
								else
								{
									group.AddName(token[0], inBraces);
								}
							}
						}
					}
				}
				token[0] = tokenizer.ReadToken();
			}
			// Skips the closing "]" before looking for "+" usages.
			token[0] = tokenizer.ReadToken();
			// Each ParseCodeSetUsage call moves token[0] past its entry, so this loop ends at the
			// first token that is not "+". The caller then sees that token.
			while (token[0].Length > 0)
			{
				if (!tokenizer.MatchesValue(token[0], "+"))
				{
					break;
				}
				group.AddConstraint(ParseCodeSetUsage(tokenizer, token));
			}
			return group;
		}
		
		/// <summary>
		/// Two forms: "+//pattern//min[-max]" (kind 1) or "+key/index///min[-max]". Leaves the
		/// token after the entry in token[0] for the caller's loop.
		/// </summary>
		public static ConstraintEntry ParseCodeSetUsage(Tokenizer tokenizer, string[] token)
		{
			ConstraintEntry entry = new ConstraintEntry();
			tokenizer.ExpectValue(token[0], "+");
			token[0] = tokenizer.ReadToken();
			// A "/" right after "+" chooses the pattern form; otherwise the token must be a
			// multi-token key.
			if (tokenizer.MatchesValue(token[0], "/"))
			{
				entry.kind = 1;
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				if (!tokenizer.IsMultiToken(token[0]))
				{
					tokenizer.ThrowError("Failed to parse CodeSetUsedPlace.");
				}
				entry.pattern = token[0];
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				// For "+//AB//2-5" this gives pattern AB, min 2 and max 5. Without a "-", maxValue
				// keeps whatever a new ConstraintEntry starts with.
				entry.minValue = Hl7Utilities.ParseInt(token[0]);
				token[0] = tokenizer.ReadToken();
				if (tokenizer.MatchesValue(token[0], "-"))
				{
					token[0] = tokenizer.ReadToken();
					entry.maxValue = Hl7Utilities.ParseInt(token[0]);
					token[0] = tokenizer.ReadToken();
				}
			}
			else
			{
				if (!tokenizer.IsMultiToken(token[0]))
				{
					tokenizer.ThrowError("Failed to parse CodeSetUsedPlace.");
				}
				// For "+K/3///1" this gives key K, index 3 and min 1; three slashes separate the
				// index from the min.
				entry.key = token[0];
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				entry.index = Hl7Utilities.ParseInt(token[0]);
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				tokenizer.ExpectValue(token[0], "/");
				token[0] = tokenizer.ReadToken();
				entry.minValue = Hl7Utilities.ParseInt(token[0]);
				token[0] = tokenizer.ReadToken();
				if (tokenizer.MatchesValue(token[0], "-"))
				{
					token[0] = tokenizer.ReadToken();
					entry.maxValue = Hl7Utilities.ParseInt(token[0]);
					token[0] = tokenizer.ReadToken();
				}
			}
			return entry;
		}
		
		public static ElementUsage ParseElementUsage(Tokenizer tokenizer, int[] ordinal)
		{
			ElementUsage usage = new ElementUsage();
			string token = tokenizer.ReadToken();
			// A "[" is skipped if present. When called from ParseCompositeItems the "[" has
			// already been read, so the first token here is normally the leading code or the id.
			if (tokenizer.MatchesValue(token, "["))
			{
				token = tokenizer.ReadToken();
			}
			if (Hl7Utilities.IsNullOrEmpty(token))
			{
				return null;
			}
			// A single token before the id is stored as the leading code by its first character,
			// and an id must then follow it.
			if (tokenizer.IsSingleToken(token))
			{
				usage.SetLeadingCode(token[0]);
				token = tokenizer.ReadToken();
				tokenizer.RequireNotEmpty(token, "ID");
			}
			usage.SetElementId(token);
			token = tokenizer.ReadToken();
			bool qualifierSet = false;
			bool ordinalSet = false;
			// Reads modifiers until "]" or an empty token. Each branch reads its own value, and
			// the read at the loop's end then fetches the next separator.
			while (!tokenizer.MatchesValue(token, "]") && !Hl7Utilities.IsNullOrEmpty(token))
			{
				if (tokenizer.MatchesValue(token, "@"))
				{
					token = tokenizer.ReadToken();
					tokenizer.RequireNotEmpty(token, "Ordinal");
					ordinal[0] = Hl7Utilities.ParseInt(token);
					usage.SetOrdinal(ordinal[0]);
					ordinalSet = true;
				}
				else if (tokenizer.MatchesValue(token, ";"))
				{
					token = tokenizer.ReadToken();
					// If a single token follows ";", continue skips the read at the loop's end.
					// That token is then handled as the next separator, and min stays at -1.
					if (tokenizer.IsSingleToken(token))
					{
						continue;
					}
					usage.SetMinOccurs(Hl7Utilities.ParseInt(token));
				}
				else if (tokenizer.MatchesValue(token, ":"))
				{
					token = tokenizer.ReadToken();
					if (tokenizer.IsSingleToken(token))
					{
						continue;
					}
					usage.SetMaxOccurs(Hl7Utilities.ParseInt(token));
				}
				else if (tokenizer.MatchesValue(token, ","))
				{
					token = tokenizer.ReadToken();
					// The first value after a comma is the qualifier and any later one is the
					// position. A single token right after the comma, as in ",,", marks the
					// qualifier slot as filled and is then handled as the next separator.
					if (tokenizer.IsSingleToken(token))
					{
						qualifierSet = true;
						continue;
					}
					if (!qualifierSet)
					{
						usage.SetQualifier(token[0]);
						qualifierSet = true;
					}
					else
					{
						usage.SetPosition(Hl7Utilities.ParseInt(token));
					}
				}
				token = tokenizer.ReadToken();
			}
			// Reaching "]" is the only way to get a usage back; running out of tokens gives null.
			if (tokenizer.MatchesValue(token, "]"))
			{
				// Without "@", the ordinal follows the last one given, so "@5" then two plain
				// items numbers them 5, 6, 7.
				if (!ordinalSet)
				{
					++ordinal[0];
					usage.SetOrdinal(ordinal[0]);
				}
				return usage;
			}
			return null;
		}

	    /// <summary>
	    /// "{n ... }" repeats its inner items n times, sharing the same objects rather than copying
	    /// them. Stops at the first token that is neither "[" nor "{", leaving it in token[0].
	    /// </summary>
	    public static void ParseCompositeItems(Tokenizer tokenizer, Core.ObjectList items, string[] token, int[] ordinal)
		{
			while (true)
			{
				// token[0] gets a fresh token on each pass, so the stop token left by a nested
				// call (normally "}") is dropped before the next item.
				token[0] = tokenizer.ReadToken();
				if (tokenizer.MatchesValue(token[0], "["))
				{
					// ParseElementUsage shares the ordinal counter, so numbering runs on across
					// items and nested groups. Its result is added as returned, null included.
					items.Add(ParseElementUsage(tokenizer, ordinal));
				}
				else
				{
					if (!tokenizer.MatchesValue(token[0], "{"))
					{
						break;
					}
					Core.ObjectList group = new Core.ObjectList();
					token[0] = tokenizer.ReadToken();
					// The repeat count is the token right after "{".
					int repeat = Hl7Utilities.ParseInt(token[0]);
					ParseCompositeItems(tokenizer, group, token, ordinal);
					// For "{2 [a][b]}" this adds a, b, a, b as the same two objects, numbered with
					// ordinals 1 and 2 only. A count of 0 drops the group, but the counter has
					// still advanced past its ordinals.
					for (int i = 0; i < repeat; i++)
					{
						for (int j = 0; j < group.Size(); j++)
						{
							items.Add(group.Get(j));
						}
					}
				}
			}
		}

	    /// <summary>
	    /// After the items, "+" introduces rules and "," introduces notes up to the end of the
	    /// line.
	    /// </summary>
	    public static TypeDefinition ParseComposite(Tokenizer tokenizer)
		{
			string number = tokenizer.ReadToken();
			tokenizer.RequireNotEmpty(number, "Composite Number");
			TypeDefinition composite = new TypeDefinition(number);
			tokenizer.ExpectValue(tokenizer.ReadToken(), "=");
			Core.ObjectList items = composite.GetElements();
			// token and ordinal are one-element arrays, so ParseCompositeItems can hand back its
			// stop token and its running ordinal.
			var token = new string[]{null};
			var ordinal = new int[]{0};
			ParseCompositeItems(tokenizer, items, token, ordinal);
			// token[0] holds the first token after the items. The rule loop does not change it, so
			// the note check below succeeds only when the items end directly at ",".
			if (tokenizer.MatchesValue(token[0], "+"))
			{
				while (true)
				{
					// ParseCompositePart returns null at the first character that can start a
					// token, which ends the rule list.
					RuleDefinition rule = ParseCompositePart(tokenizer);
					if (rule == null)
					{
						break;
					}
					composite.AddAttribute(rule);
				}
			}
			if (tokenizer.MatchesValue(token[0], ","))
			{
				while (true)
				{
					// Notes are read up to each ",". An empty note is still added unless the
					// tokenizer is also at the end.
					string note = tokenizer.ReadUntil(',');
					if (Hl7Utilities.IsNullOrEmpty(note) && tokenizer.IsAtEnd())
					{
						break;
					}
					composite.AddNote(note);
				}
			}
			return composite;
		}
		
		/// <summary>
		/// A "D" starts a named rule read up to ")"; any other non-token character is a one-letter
		/// rule followed by a number. Returns null to end the rule list.
		/// </summary>
		public static RuleDefinition ParseCompositePart(Tokenizer tokenizer)
		{
			RuleDefinition rule = new RuleDefinition();
			char first = tokenizer.PeekChar();
			if (first == 'D')
			{
				string name = tokenizer.ReadToken();
				string body = tokenizer.ReadUntil(')');
				// The D form passes the name token and the text read up to ")" to ParseRule.
				rule.ParseRule(name, body);
				return rule;
			}
			if (!tokenizer.IsTokenChar(first))
			{
				string number = tokenizer.ReadNumber(1);
				// The one-letter form passes the peeked character as the rule name, with the
				// number read after it as the body.
				rule.ParseRule(first.ToString() ?? "", number);
				return rule;
			}
			return null;
		}
		
		public static SegmentType ParseSegment(Tokenizer tokenizer)
		{
			string number = tokenizer.ReadToken();
			tokenizer.RequireNotEmpty(number, "Composite Number");
			SegmentType segment = new SegmentType(number);
			tokenizer.ExpectValue(tokenizer.ReadToken(), "=");
			Core.ObjectList items = segment.GetElements();
			string[] token = new string[]{null};
			var ordinal = new int[]{0};
			ParseCompositeItems(tokenizer, items, token, ordinal);
			if (tokenizer.MatchesValue(token[0], "+"))
			{
				while (true)
				{
					RuleDefinition rule = ParseCompositePart(tokenizer);
					if (rule == null)
					{
						break;
					}
					segment.AddRule(rule);
				}
				// Unlike composites, segments read past the rules before checking for ",".
				token[0] = tokenizer.ReadToken();
			}
			if (tokenizer.MatchesValue(token[0], ","))
			{
				while (true)
				{
					// Qualifiers are split on "," just like composite notes, until an empty read
					// happens at the end of the line.
					string qualifier = tokenizer.ReadUntil(',');
					if (Hl7Utilities.IsNullOrEmpty(qualifier) && tokenizer.IsAtEnd())
					{
						break;
					}
					segment.AddQualifier(qualifier);
				}
			}
			return segment;
		}

	    public static SegmentRef ParseSegmentItem(Tokenizer tokenizer, int[] ordinal)
		{
			SegmentRef segmentRef = new SegmentRef();
			string token = tokenizer.ReadToken();
			if (tokenizer.MatchesValue(token, "["))
			{
				token = tokenizer.ReadToken();
			}
			if (Hl7Utilities.IsNullOrEmpty(token))
			{
				return null;
			}
			// A single token before the name becomes the reference's code, by its first character.
			if (tokenizer.IsSingleToken(token))
			{
				segmentRef.SetCode(token[0]);
				token = tokenizer.ReadToken();
				tokenizer.RequireNotEmpty(token, "ID");
			}
			segmentRef.SetName(token);
			token = tokenizer.ReadToken();
			bool markerSet = false;
			bool ordinalSet = false;
			while (!tokenizer.MatchesValue(token, "]") && !Hl7Utilities.IsNullOrEmpty(token))
			{
				// "*" sets the repeat count. "@" sets an explicit occurrence and also resets the
				// shared counter, so later unnumbered references continue from it.
				if (tokenizer.MatchesValue(token, "*"))
				{
					token = tokenizer.ReadToken();
					tokenizer.RequireNotEmpty(token, "Mask");
					segmentRef.SetRepeat(Hl7Utilities.ParseInt(token));
				}
				else if (tokenizer.MatchesValue(token, "@"))
				{
					token = tokenizer.ReadToken();
					tokenizer.RequireNotEmpty(token, "Ordinal");
					ordinal[0] = Hl7Utilities.ParseInt(token);
					segmentRef.SetOccurrence(ordinal[0]);
					ordinalSet = true;
				}
				else if (tokenizer.MatchesValue(token, ","))
				{
					// The first value after a comma is the marker character and later ones are the
					// level. A second "," right after the first only marks the marker slot as
					// filled, then is handled again as a separator.
					token = tokenizer.ReadToken();
					if (tokenizer.MatchesValue(token, ","))
					{
						markerSet = true;
						continue;
					}
					if (!markerSet)
					{
						segmentRef.SetMarker(token[0]);
						markerSet = true;
					}
					else if (tokenizer.MatchesValue(token, ">"))
					{
						// The token after ">" is read and discarded, and the level becomes the
						// fixed value 200000 rather than a parsed number.
						tokenizer.ReadToken();
						segmentRef.SetLevel(200000);
					}
					else
					{
						segmentRef.SetLevel(Hl7Utilities.ParseInt(token));
					}
				}
				token = tokenizer.ReadToken();
			}
			if (tokenizer.MatchesValue(token, "]"))
			{
				// As with element usages, an unnumbered reference gets the previous occurrence
				// plus one, so "@3" followed by two plain items gives 3, 4 and 5.
				if (!ordinalSet)
				{
					++ordinal[0];
					segmentRef.SetOccurrence(ordinal[0]);
				}
				return segmentRef;
			}
			return null;
		}

	    /// <summary>
	    /// "+n" and "-n" change the step added to the running position before each segment, so with
	    /// the default step 10 three segments get 10, 20, 30. "{name:count ... }" opens a nested
	    /// group, "&gt;" count meaning int.MaxValue. "^" tokens are skipped. Ends at "}" or end of
	    /// line.
	    /// </summary>
	    public static void ParseSegmentItems(Tokenizer tokenizer, Core.ObjectList items, string[] token, int[] position, int[] step, int[] ordinal)
		{
			while (true)
			{
				token[0] = tokenizer.ReadToken();
				// "^" tokens fall through, and the loop simply reads the next token.
				if (!tokenizer.MatchesValue(token[0], "^"))
				{
					if (tokenizer.MatchesValue(token[0], "+"))
					{
						token[0] = tokenizer.ReadToken();
						// The new step applies to every later segment, including those inside and
						// after nested groups, because step is shared by reference.
						step[0] = Hl7Utilities.ParseInt(token[0]);
					}
					else if (tokenizer.MatchesValue(token[0], "-"))
					{
						token[0] = tokenizer.ReadToken();
						step[0] = - 1 * Hl7Utilities.ParseInt(token[0]);
					}
					else if (tokenizer.MatchesValue(token[0], "{"))
					{
						RepeatGroup group = new RepeatGroup();
						// The token after "{" is only peeked. Anything that is not a single token
						// is read as the group name, and a ":" peeked after that introduces the
						// count.
						token[0] = tokenizer.PeekToken();
						if (!tokenizer.IsSingleToken(token[0]))
						{
							group.SetName(tokenizer.ReadToken());
							token[0] = tokenizer.PeekToken();
						}
						if (tokenizer.MatchesValue(token[0], ":"))
						{
							token[0] = tokenizer.ReadToken();
							token[0] = tokenizer.ReadToken();
							if (tokenizer.MatchesValue(token[0], ">"))
							{
								token[0] = tokenizer.ReadToken();
								group.SetGroupCount(int.MaxValue);
							}
							else
							{
								group.SetGroupCount(Hl7Utilities.ParseInt(token[0]));
							}
							// token[0] is set by peeking only, so nothing after the count is
							// consumed before the nested call reads its first item.
							token[0] = tokenizer.PeekToken();
						}
						// The nested call stops at "}" and shares position, step and ordinal, so
						// numbering inside the group continues the outer sequence.
						ParseSegmentItems(tokenizer, group.GetMembers(), token, position, step, ordinal);
						// Called only after all members are parsed, because it depends on the
						// member count.
						group.MarkFirstMember();
						items.Add(group);
					}
					else
					{
						if (tokenizer.MatchesValue(token[0], "}") || tokenizer.IsAtEnd())
						{
							break;
						}
						// token[0] has already consumed the opening token (normally "["), so
						// ParseSegmentItem's own first read gets the code or name.
						SegmentRef segmentRef = ParseSegmentItem(tokenizer, ordinal);
						// The position advances before the null check, so an unparsed reference
						// still uses up a position. With step 10 and a failed second item, the
						// third item gets 30.
						position[0] += step[0];
						if (segmentRef != null)
						{
							segmentRef.SetPosition(position[0]);
							items.Add(segmentRef);
						}
					}
				}
			}
		}
		
		public static MessageDefinition ParseSet(Tokenizer tokenizer)
		{
			string name = tokenizer.ReadToken();
			tokenizer.RequireNotEmpty(name, "Set Name");
			MessageDefinition set = new MessageDefinition(name);
			tokenizer.ExpectValue(tokenizer.ReadToken(), "=");
			// position starts at 0, so with the default step the first segment is at 10.
			int[] position = new int[]{0};
			// Default position step is 10, the code of '\n'.
			var step = new int[]{('\n')};
			var ordinal = new int[]{0};
			Core.ObjectList items = set.GetItems();
			var token = new string[]{null};
			// The arrays are created once per set, so positions, step changes and ordinals run
			// across the whole set and all nested groups.
			ParseSegmentItems(tokenizer, items, token, position, step, ordinal);
			return set;
		}
		
		public static Core.ObjectList ParseColumns(string text)
		{
			Core.ObjectList columns = new Core.ObjectList();
			Tokenizer tokenizer = new Tokenizer(text);
            // Each ParseColumn call consumes one column, and the loop ends when no token remains.
            while (true)
			{
                ColumnSpec column = ParseColumn(tokenizer);
				if (column == null)
				{
					break;
				}
				columns.Add(column);
			}
			return columns;
		}
		
		/// <summary>
		/// Reads a letter, an optional second letter, then either [min:max:step] or *count.
		/// </summary>
		private static ColumnSpec ParseColumn(Tokenizer tokenizer)
		{
			string token = tokenizer.ReadToken();
			if (Hl7Utilities.IsNullOrEmpty(token))
			{
				return null;
			}
			char trailing = '\0';
			// -2 marks a bound, step or count that the text did not give.
			int minimum = - 2;
			int maximum = - 2;
			int step = - 2;
			int count = - 2;
			// Only the first character of the first token is kept as the leading letter.
			char leading = token[0];
			token = tokenizer.PeekToken();
			// A second letter is taken only when the next token starts with a letter character.
			// Otherwise the peeked token is reused for the "[" and "*" checks.
			if (!Hl7Utilities.IsNullOrEmpty(token) && token.Length > 0 && Hl7Utilities.IsLetterChar(token[0]))
			{
				trailing = token[0];
				tokenizer.ReadToken();
				token = tokenizer.PeekToken();
			}
			if (tokenizer.MatchesValue(token, "["))
			{
				tokenizer.ReadToken();
				token = tokenizer.ReadUntil(']');
				// For "[1::5]" this sets minimum 1 and step 5 and leaves maximum at -2; parts
				// after the third are ignored.
				string[] parts = Hl7Utilities.SplitOn(token, ':');
				if (parts.Length != 0 && parts[0].Length > 0)
				{
					minimum = Hl7Utilities.ParseInt(parts[0]);
				}
				if (parts.Length > 1 && parts[1].Length > 0)
				{
					maximum = Hl7Utilities.ParseInt(parts[1]);
				}
				if (parts.Length > 2 && parts[2].Length > 0)
				{
					step = Hl7Utilities.ParseInt(parts[2]);
				}
			}
			else if (tokenizer.MatchesValue(token, "*"))
			{
				tokenizer.ReadToken();
				count = Hl7Utilities.ParseInt(tokenizer.ReadToken());
			}
			return new ColumnSpec(leading, trailing, minimum, maximum, step, count);
		}
		
		/// <summary>
		/// Line form: location,number,text. The number must be an integer; "\r" and "\n" escapes in
		/// the text become real line breaks. Location fields are "~"-separated and their meaning
		/// depends on kind; where a usage code is expected, a non-integer field is taken as the
		/// data type and the later fields shift down by one.
		/// </summary>
		public static TextEntry ParseText(Tokenizer tokenizer, int kind)
		{
			// The location is everything before the first ",". The second field must be an integer
			// and is stored through SetDecimals.
			string location = tokenizer.ReadUntil(',');
			tokenizer.RequireNotEmpty(location, "WHERE the text is");
			string decimalsText = tokenizer.ReadUntil(',').Trim();
			tokenizer.RequireNotEmpty(decimalsText, "WHAT the text is");
			if (! IsInteger(decimalsText))
			{
				tokenizer.ThrowError(decimalsText + " cannot be parsed as integer");
			}
			// Everything left up to '\0' is the text, with literal backslash-r and backslash-n
			// pairs turned into real carriage returns and line feeds.
			string text = tokenizer.ReadUntil('\0').Replace("\\r", "\r").Replace("\\n", "\n");
			TextEntry entry = new TextEntry();
			entry.SetKind(kind);
			entry.SetText(text);
			entry.SetDecimals(Hl7Utilities.ParseInt(decimalsText));
			Core.ObjectList fields = new Core.ObjectList();
			SplitTokens(location, "~", fields);
			int fieldCount = fields.Size();
			// The kinds differ only in their leading fields: kind 0 has name, min and max; kind 1
			// has segment id and max; kind 2 has a composite id; kind 3 has an element id. Any
			// other kind sets no location fields.
			switch (kind)
			{
				
				case 0: 
					if (fieldCount > 0)
					{
						entry.SetName((string) fields.Get(0));
					}
					if (fieldCount > 1)
					{
						entry.SetMinCount(Hl7Utilities.ParseInt((string) fields.Get(1)));
					}
					if (fieldCount > 2)
					{
						entry.SetMaxCount(Hl7Utilities.ParseInt((string) fields.Get(2)));
					}
					if (fieldCount > 3)
					{
						// For "N~1~2~3~AN~10~4" this gives usage 3, type AN, length 10 and repeat
						// 4. "N~1~2~AN~10" instead takes AN as the type and 10 as the length.
						if (IsInteger((string) fields.Get(3)))
						{
							entry.SetUsageCode(Hl7Utilities.ParseInt((string) fields.Get(3)));
							if (fieldCount > 4)
							{
								entry.SetDataType((string) fields.Get(4));
							}
							if (fieldCount > 5)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(5)));
							}
							if (fieldCount > 6)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(6)));
							}
						}
						else
						{
							entry.SetDataType((string) fields.Get(3));
							if (fieldCount > 4)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(4)));
							}
							if (fieldCount > 5)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(5)));
							}
						}
					}
					break;
				
				case 1: 
					if (fieldCount > 0)
					{
						entry.SetSegmentId((string) fields.Get(0));
					}
					if (fieldCount > 1)
					{
						entry.SetMaxCount(Hl7Utilities.ParseInt((string) fields.Get(1)));
					}
					if (fieldCount > 2)
					{
						// Same rule as kind 0, one field earlier: an integer third field is the
						// usage code, otherwise it is the data type.
						if (IsInteger((string) fields.Get(2)))
						{
							entry.SetUsageCode(Hl7Utilities.ParseInt((string) fields.Get(2)));
							if (fieldCount > 3)
							{
								entry.SetDataType((string) fields.Get(3));
							}
							if (fieldCount > 4)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(4)));
							}
							if (fieldCount > 5)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(5)));
							}
						}
						else
						{
							entry.SetDataType((string) fields.Get(2));
							if (fieldCount > 3)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(3)));
							}
							if (fieldCount > 4)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(4)));
							}
						}
					}
					break;
				
				case 2: 
					if (fieldCount > 0)
					{
						entry.SetCompositeId((string) fields.Get(0));
					}
					if (fieldCount > 1)
					{
						// Here the usage code or data type is the second field, right after the
						// composite id.
						if (IsInteger((string) fields.Get(1)))
						{
							entry.SetUsageCode(Hl7Utilities.ParseInt((string) fields.Get(1)));
							if (fieldCount > 2)
							{
								entry.SetDataType((string) fields.Get(2));
							}
							if (fieldCount > 3)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(3)));
							}
							if (fieldCount > 4)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(4)));
							}
						}
						else
						{
							entry.SetDataType((string) fields.Get(1));
							if (fieldCount > 2)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(2)));
							}
							if (fieldCount > 3)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(3)));
							}
						}
					}
					break;
				
				case 3: 
					if (fieldCount > 0)
					{
						entry.SetElementId((string) fields.Get(0));
					}
					if (fieldCount > 1)
					{
						// For "E1~AN~5", AN is not an integer, so it becomes the data type and 5
						// the length.
						if (IsInteger((string) fields.Get(1)))
						{
							entry.SetUsageCode(Hl7Utilities.ParseInt((string) fields.Get(1)));
							if (fieldCount > 2)
							{
								entry.SetDataType((string) fields.Get(2));
							}
							if (fieldCount > 3)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(3)));
							}
							if (fieldCount > 4)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(4)));
							}
						}
						else
						{
							entry.SetDataType((string) fields.Get(1));
							if (fieldCount > 2)
							{
								entry.SetLength(Hl7Utilities.ParseInt((string) fields.Get(2)));
							}
							if (fieldCount > 3)
							{
								entry.SetRepeatCount(Hl7Utilities.ParseInt((string) fields.Get(3)));
							}
						}
					}
					break;
				}
			return entry;
		}
		
		private static void SplitTokens(string text, string delimiter, Core.ObjectList result)
		{
			// Each piece is trimmed, so "A ~ B" gives A and B.
			EdiPathStep parser = new EdiPathStep(text, delimiter, false);
			while (parser.HasMoreTokens())
			{
				result.Add(parser.NextToken().Trim());
			}
		}
		
		/// <summary>
		/// int.Parse can throw on empty, non-numeric or overflowing text; all of those count as not
		/// an integer.
		/// </summary>
		private static bool IsInteger(string text)
		{
			try
			{
				// int.Parse with its default style also accepts surrounding white space and a
				// leading sign, so " -5" counts as an integer; null text also ends in the catch
				// and gives false.
				int.Parse(text);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
