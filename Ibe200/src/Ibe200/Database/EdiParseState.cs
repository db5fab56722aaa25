/*
 * Rebuilds SegmentGroup records from a stream of nested JSON keys and values, using one
 * EdiParseState for each open nesting level. EdiWriter2.EnterState calls Advance with each key to
 * push a child state. Advance picks the child's number from the parent's state and the key.
 * EdiWriter2.LeaveState calls Leave to pop the child, and Leave applies the child's Value, element
 * or group to its parent. Finished groups appear as Result on the state that becomes current,
 * where EdiWriter2.ParseNode collects them. All states share the root's pool, so popped objects
 * are cleared and reused rather than allocated again.
 */
using System;

namespace Ibe200.Database {
	class EdiParseState {
		/// <summary>
		/// These name the numeric states, but the switches in Advance and Leave use the numbers
		/// directly, so 28 is StateTrailer, 21 is StateLoop, 25 is StateComposite and so on.
		/// </summary>
		private const int StateStart = 0;
		private const int StateRoot = 1;
		private const int StateInterchangeMeta = 2;
		private const int StateInterchangeType = 3;
		private const int StateInterchangeDelimiters = 4;
		private const int StateInterchangeElement = 5;
		private const int StateFunctionalGroups = 6;
		private const int StateFunctionalGroup = 7;
		private const int StateFunctionalGroupMeta = 8;
		private const int StateFunctionalGroupType = 9;
		private const int StateFunctionalGroupElement = 10;
		private const int StateTransactionSets = 11;
		private const int StateTransactionSet = 12;
		private const int StateTransactionSetMeta = 13;
		private const int StateTransactionSetType = 14;
		private const int StateTransactionSetElement = 15;
		private const int StateSegments = 16;
		private const int StateSegment = 17;
		private const int StateSegmentType = 18;
		private const int StateSegmentName = 19;
		private const int StateSegmentElement = 20;
		private const int StateLoop = 21;
		private const int StateLoopSegments = 22;
		private const int StateElementValue = 23;
		private const int StateElementType = 24;
		private const int StateComposite = 25;
		private const int StateComponent = 26;
		private const int StateComponentValue = 27;
		private const int StateTrailer = 28;
		/// <summary>
		/// A child whose key Advance does not recognise keeps state 0, and Leave does nothing for
		/// state 0.
		/// </summary>
		internal int state = 0;
		public string Token = "";
		public string Value = "";
		/// <summary>
		/// parent is the enclosing level, and Leave returns it as the new current state; root is
		/// the first state, and it owns the pool.
		/// </summary>
		internal EdiParseState parent;
		internal EdiParseState root;
		internal SegmentGroup group;
		internal RepeatingElement element;
		internal EdiElement component;
		/// <summary>
		/// Only the root gets a pool, through Initialize; every other state reaches it through
		/// root.
		/// </summary>
		internal Core.ObjectList pool = null;
		internal EdiWriter2 writer;
		public SegmentGroup Result = null;
		/// <summary>
		/// Leave sets this on the meta state when its delimiters child closes;
		/// EdiWriter2.LeaveState loads it and then clears it.
		/// </summary>
		public Delimiters PendingDelimiters = null;
		/// <summary>
		/// Called once on the root with itself as root; Advance copies root and writer into every
		/// child it creates.
		/// </summary>
		public void Initialize(EdiParseState root, EdiWriter2 writer) {
			this.root = root;
			this.pool = new Core.ObjectList();
			this.writer = writer;
		}
		/// <summary>
		/// Resets the parsing fields but keeps parent, root and writer: Leave still reads parent
		/// after pooling this state, and Advance overwrites the other two on reuse.
		/// </summary>
		private EdiParseState Clear() {
			this.state = 0;
			this.group = null;
			this.element = null;
			this.component = null;
			this.Token = "";
			this.Value = "";
			this.Result = null;
			this.PendingDelimiters = null;
			return this;
		}
		/// <summary>
		/// Takes the most recently returned state from the end of the shared pool, or returns null
		/// when the pool is empty so that Advance allocates a new one.
		/// </summary>
		private EdiParseState TakeFromPool() {
			if (this.root.pool.Size() > 0) {
				int last = this.root.pool.Size() - 1;
				EdiParseState pooled = (EdiParseState)this.root.pool.Get(last);
				this.root.pool.RemoveAt(last);
				return pooled;
			}
			return null;
		}
		private void ReturnToPool(EdiParseState used) {
			this.root.pool.Add(used.Clear());
		}
		/// <summary>
		/// Builds the state for a key nested inside this one. For example, under the root object
		/// (state 1) the TransactionSetElement key gives 11, its unnamed array item gives 12, and
		/// that item's MetaElement key gives 13 with a new group.
		/// </summary>
		public EdiParseState Advance(string token) {
			EdiParseState next = this.TakeFromPool();
			if (next == null) {
				next = new EdiParseState();
			}
			next.Token = token;
			next.root = this.root;
			next.parent = this;
			next.writer = this.writer;
			switch (this.state) {
			case 0:
				next.state = 1;
				break;
			case 1:
				if (token.Equals(this.writer.MetaElement)) {
					next.state = 2;
					next.group = new SegmentGroup();
				} else {
					if (token.Equals(this.writer.FunctionalGroupElement)) {
						next.state = 6;
					} else {
						if (token.Equals(this.writer.TransactionSetElement)) {
							next.state = 11;
						} else {
							if (token.Equals(this.writer.SegmentElement)) {
								next.state = 16;
							} else {
								// A key accepted by the inner codec's MatchesSixth becomes a
								// trailer (state 28), whose group is already named /Interchange.
								if (this.writer.CreateChild().MatchesSixth(token)) {
									next.state = 28;
									next.group = new SegmentGroup();
									next.group.SetDefinitionName("/Interchange");
								}
							}
						}
					}
				}
				break;
			case 2:
				if (token.Equals(this.writer.TypeElement)) {
					next.state = 3;
				} else {
					if (token.Equals(this.writer.DelimitersElement)) {
						next.state = 4;
					} else {
						// Any other key inside meta is an element of the header group and is named
						// after the key.
						next.state = 5;
						next.element = new RepeatingElement();
						next.element.SetName(token);
					}
				}
				break;
			// Inside an element object, a type key turns the element composite (see Leave case
			// 24), and a value key carries its simple value.
			case 5:
			case 10:
			case 15:
			case 20:
				if (token.Equals(this.writer.TypeElement)) {
					next.state = 24;
				} else {
					if (token.Equals(this.writer.ValueElement)) {
						next.state = 23;
					}
				}
				break;
			case 6:
				// Array items arrive with an empty token, and only these items become group
				// objects.
				if (token.Length == 0) {
					next.state = 7;
				}
				break;
			case 7:
				if (token.Equals(this.writer.MetaElement)) {
					next.state = 8;
					next.group = new SegmentGroup();
				} else {
					if (token.Equals(this.writer.TransactionSetElement)) {
						next.state = 11;
					} else {
						if (this.writer.CreateChild().MatchesFifth(token)) {
							next.state = 28;
							next.group = new SegmentGroup();
							next.group.SetDefinitionName("/FunctionalGroup");
						}
					}
				}
				break;
			case 8:
				if (token.Equals(this.writer.TypeElement)) {
					next.state = 9;
				} else {
					next.state = 10;
					next.element = new RepeatingElement();
					next.element.SetName(token);
				}
				break;
			case 11:
				if (token.Length == 0) {
					next.state = 12;
				}
				break;
			case 12:
				if (token.Equals(this.writer.MetaElement)) {
					next.state = 13;
					next.group = new SegmentGroup();
				} else {
					if (token.Equals(this.writer.SegmentElement)) {
						next.state = 16;
					} else {
						if (this.writer.CreateChild().MatchesFourth(token)) {
							next.state = 28;
							next.group = new SegmentGroup();
							next.group.SetDefinitionName("/TransactionSet");
						}
					}
				}
				break;
			case 13:
				if (token.Equals(this.writer.TypeElement)) {
					next.state = 14;
				} else {
					next.state = 15;
					next.element = new RepeatingElement();
					next.element.SetName(token);
				}
				break;
			case 16:
			// The arrays under a loop (22) hold segments in the same way as the plain segments key
			// (16).
			case 22:
				if (token.Length == 0) {
					next.state = 17;
					next.group = new SegmentGroup();
				}
				break;
			case 17:
			// Segment objects and trailer objects share key handling. A desc key leaves the child
			// at state 0, so the description text is dropped.
			case 28:
				if (token.Equals(this.writer.TypeElement)) {
					next.state = 18;
				} else {
					if (token.Equals(this.writer.DescElement)) {} else {
						if (token.Equals(this.writer.NameElement)) {
							next.state = 19;
						} else {
							next.state = 20;
							next.element = new RepeatingElement();
							next.element.SetName(token);
						}
					}
				}
				break;
			// Every key under a loop object is read as a list of segments.
			case 21:
				next.state = 22;
				break;
			// Inside a composite, every key except desc becomes a named component that waits for
			// its value key.
			case 25:
				if (token.Equals(this.writer.DescElement)) {} else {
					next.component = new EdiElement();
					next.component.SetPrimaryName(token);
					next.state = 26;
				}
				break;
			case 26:
				if (token.Equals(this.writer.ValueElement)) {
					next.state = 27;
				}
				break;
			}
			return next;
		}
		/// <summary>
		/// Applies this finished state to its parent, returns it to the pool and hands back the
		/// parent. Headers, segments and trailers publish their group through Result; a container
		/// that closes without one receives a synthesized end group.
		/// </summary>
		public EdiParseState Leave() {
			switch (this.state) {
			case 3:
				this.OnType("Interchange");
				this.parent.group.SetDefinitionName(this.Value);
				break;
			// The value is the UNA body written by EdiWriter2.WriteDelimiters, so ":+.? '" becomes
			// "UNA:+.? '". A body shorter than five characters (eight with the prefix) is ignored.
			case 4: {
				string una = "UNA" + this.Value;
				if (una.Length >= 8) {
					Delimiters delimiters = new Delimiters();
					EdifactSyntax.ParseUnaSegment(una, delimiters);
					this.parent.PendingDelimiters = delimiters;
				}
			}
				break;
			case 9:
				this.OnType("FunctionalGroup");
				this.parent.group.SetDefinitionName(this.Value);
				break;
			case 14:
				this.OnType("TransactionSet");
				this.parent.group.SetDefinitionName(this.Value);
				break;
			// A segment typed Loop turns its parent object into a loop: the parent's group is
			// dropped, and its later keys are read as segment lists.
			case 18:
				if (this.Value.Equals("Loop")) {
					this.parent.group = null;
					this.parent.state = 21;
				} else {
					this.OnType("Segment");
				}
				break;
			case 19:
				this.parent.group.SetDefinitionName(this.Value);
				break;
			// Any type key under an element switches the parent element to state 25, so its later
			// keys are read as components.
			case 24:
				this.OnType("Composite");
				this.parent.state = 25;
				break;
			case 23:
				this.parent.element.SetCurrentValue(this.Value);
				break;
			case 5:
			case 10:
			case 15:
			case 20:
			// The element is added to the group of the object above, including an element that was
			// switched to composite.
			case 25:
				this.parent.group.AddSegment(this.element);
				break;
			case 27:
				this.parent.component.SetValue(this.Value);
				break;
			case 26:
				this.parent.element.AddComponent(this.component);
				break;
			case 2:
			case 8:
			case 13:
			case 17:
				this.parent.Result = this.group;
				break;
			// A trailer sits inside its container object, so its group goes to the container's
			// parent; the container's own Leave (cases 12, 7 and 1) then finds a Result and does
			// not synthesize an end.
			case 28:
				this.parent.parent.Result = this.group;
				break;
			// No trailer arrived, so an end marker with the matching name stands in for it.
			case 12:
				if (this.parent.Result == null) {
					this.parent.Result = this.CreateTransactionSetEnd();
				}
				break;
			case 7:
				if (this.parent.Result == null) {
					this.parent.Result = this.CreateFunctionalGroupEnd();
				}
				break;
			case 1:
				if (this.parent.Result == null) {
					this.parent.Result = this.CreateInterchangeEnd();
				}
				break;
			default:
				break;
			}
			// The state is cleared and pooled before the return, which still works because Clear
			// leaves parent intact.
			this.ReturnToPool(this);
			return this.parent;
		}
		private void OnType(string type) {
		}
		private SegmentGroup CreateTransactionSetEnd() {
			SegmentGroup end = new SegmentGroup();
			end.SetDefinitionName("/TransactionSet");
			return end;
		}
		private SegmentGroup CreateFunctionalGroupEnd() {
			SegmentGroup end = new SegmentGroup();
			end.SetDefinitionName("/FunctionalGroup");
			return end;
		}
		private SegmentGroup CreateInterchangeEnd() {
			SegmentGroup end = new SegmentGroup();
			end.SetDefinitionName("/Interchange");
			return end;
		}
	}
}
