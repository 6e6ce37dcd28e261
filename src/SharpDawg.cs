/*
 * Looks up words in a dictionary stored as a compact letter graph whose nodes are 64-bit masks.
 * Each set bit below LetterNodeCount marks an outgoing letter, and the bit at LetterNodeCount
 * marks a word end. Initialize decodes the node masks (_supers) and child-position lists (_nodes)
 * on a background thread and sets IsInitialised last, so lookups should wait until it is true.
 * Lookups step from node to node with GetNextNodePositionForCharacter, which finds a child's slot
 * by counting set bits. FindNextWord enumerates words depth first for the longest-word search, and
 * an optional second instance serves as a blacklist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Compression;

public sealed class SharpDawg {
	public const char WILDCARD = '?';

	/// <summary>
	/// Bit position LetterNodeCount in a node mask, just above the letter bits, set when the path
	/// to that node spells a complete word.
	/// </summary>
	long _fullWordBit = 1;
	int[] _translatorChars;
	long[] _supers;
	int[] _firstNodes;
	int[][] _nodes;

	bool _isInitialised;
	public bool IsInitialised { get { return _isInitialised; } }

	static byte[] _bitcounts;
	/// <summary>
	/// Shared by all instances. _bitmasks[i] keeps bits 0 through i, for example i = 2 gives binary
	/// 111; every constructor rewrites it with the same values.
	/// </summary>
	static long[] _bitmasks = new long[64];

	SharpDawg _blackListDictionary;

	public SharpDawg(DawgMetadata metadataIn) {
		_fullWordBit = 1L << metadataIn.LetterNodeCount;
		_translatorChars = metadataIn.TranslatorChars;

		for (int i = 0; i < 64; i++) {
			_bitmasks[i] = (1L << (i + 1)) - 1L;
		}
	}

	/// <summary>
	/// The data holds an int node count, then an int byte length and a compressed block of 8-byte
	/// node masks, then an int byte length and a compressed block where each node has an int child
	/// count followed by that many int positions.
	/// </summary>
	public void Initialize(byte[] data, SharpDawg blackListDictionary = null) {
		_blackListDictionary = blackListDictionary;
		Thread thread = new Thread(() => {

			int count = 0, totalBytes = 0;
			using (BinaryReader reader = new BinaryReader(new MemoryStream(data))) {

				count = reader.ReadInt32();
				// Arrays have count + 1 slots, but only the first count are filled from the data.
				_supers = new long[count + 1];
				_nodes = new int[count + 1][];

				int lengthSupers = reader.ReadInt32();
				byte[] dataSupers = reader.ReadBytes(lengthSupers);
				dataSupers = LZCompression.decompress(dataSupers);
				totalBytes = 0;
				for (int i = 0; i < count; i++) {
					_supers[i] = BitConverter.ToInt64(dataSupers, totalBytes);
					totalBytes += 8;
				}

				int lengthNodes = reader.ReadInt32();
				byte[] dataNodes = reader.ReadBytes(lengthNodes);
				dataNodes = LZCompression.decompress(dataNodes);
				totalBytes = 0;
				for (int i = 0; i < count; i++) {
					int length = BitConverter.ToInt32(dataNodes, totalBytes);
					totalBytes += 4;
					_nodes[i] = new int[length];
					for (int j = 0; j < length; j++) {
						_nodes[i][j] = BitConverter.ToInt32(dataNodes, totalBytes);
						totalBytes += 4;
					}
				}
			}
			// Root children are cached for ContainsWord, which indexes this list directly by
			// translator index instead of through a bitmask.
			_firstNodes = _nodes[0];
			InitializeBitcounts();
			_isInitialised = true;
		});
		thread.Start();
	}

	public bool ContainsWord(string word) {
		return ContainsWord(word.ToCharArray());
	}

	/// <summary>
	/// The word must have at least one character, because word[0] is read before the loop.
	/// </summary>
	public bool ContainsWord(char[] word) {

		int len = word.Length;

		int x = _translatorChars[word[0]];
		int p = _firstNodes[x];
		long s = _supers[p];

		for (int i = 1; i < len; i++) {
			p = GetNextNodePositionForCharacter(word[i], s, p);
			if (p == -1) return false;
			s = _supers[p];
		}

		// A node ends a word when its flag bit is set or when it has no bits at all, which is
		// treated as a leaf.
		return ((s & _fullWordBit) != 0 || s == 0);
	}

	public string GetFirstWordWithWildcard(string word) {
		return GetFirstWordWithWildcard(word, 0, 0);
	}

	/// <summary>
	/// onComplete is invoked on the new worker thread, not the caller's thread.
	/// </summary>
	public void ThreadedGetLongestWordsWithLetters(char[] letters, int minWordLength, int maxWordLength, Action<List<string>> onComplete) {
		Thread thread = new Thread(() => {
			onComplete(GetLongestWordsWithLetters(letters, minWordLength, maxWordLength));
		});
		thread.Start();
	}

	/// <summary>
	/// Walks every dictionary word up to maxWordLength and keeps those that are spelled from
	/// letters, each letter used at most once, that are not blacklisted, and that have the greatest
	/// length found. Example: letters "tacs" with minimum 3 first keep "cat", then "acts" clears
	/// the list and leaves ["acts"]. Returns an empty list when nothing qualifies.
	/// </summary>
	public List<string> GetLongestWordsWithLetters(char[] letters, int minWordLength, int maxWordLength) {

		List<string> longestWords = new List<string>();
		// Starting at minWordLength makes shorter words fail the first check inside the callback.
		int lastWordLength = minWordLength;
		bool[] used = new bool[letters.Length];
		char[] nodeLetters = LanguinisLetterDistributor.Instance.GetLettersUsedInCurrentLanguage();
		FindNextWord(0, nodeLetters, new StringBuilder(), maxWordLength, (s) => {
			if (s.Length < lastWordLength) return;

			for (int i = 0; i < letters.Length; i++) {
				used[i] = false;
			}

			// Greedy multiset check: each character claims the first unused matching letter, and
			// the word is rejected as soon as one character has none left.
			for (int i = 0; i < s.Length; i++) {
				bool found = false;
				for (int j = 0; j < letters.Length; j++) {
					if (s[i] == letters[j] && !used[j]) {
						used[j] = true;
						found = true;
						break;
					}
				}
				if (!found) return;
			}

			if (IsBlackListed(s)) return;

			// A longer word discards earlier, shorter results; equal lengths are appended.
			if (s.Length > lastWordLength) {
				longestWords.Clear();
				lastWordLength = s.Length;
			}

			longestWords.Add(s);
		});

		return longestWords;
	}

	private bool IsBlackListed(string s) {
		if (_blackListDictionary != null) {
			return _blackListDictionary.ContainsWord(s);
		}
		return false;
	}

		/// <summary>
		/// Returns the first word, in nodeLetters order, that matches word with each WILDCARD
		/// replaced by a letter, or null. Example: "c?t" tries 'a' first and returns "cat" if that
		/// path ends on a word node.
		/// </summary>
		string GetFirstWordWithWildcard(string word, int letterIndex, int nodePosition) {
		StringBuilder sb = new StringBuilder();
		int len = word.Length;
		long node = _supers[nodePosition];
		char[] nodeLetters = LanguinisLetterDistributor.Instance.GetLettersUsedInCurrentLanguage();
		for (int i = letterIndex; i < len; i++) {
			char chr = word[i];
			if (chr == WILDCARD) {
				for (int j = 0; j < nodeLetters.Length; j++) {
					chr = nodeLetters[j];
					int newNodePosition = GetNextNodePositionForCharacter(chr, node, nodePosition);
					if (newNodePosition != -1) {
						string remainderOfWord = GetFirstWordWithWildcard(word, i + 1, newNodePosition);
						// The remainder counts only if it covers every remaining character of the
						// input.
						if (remainderOfWord != null && remainderOfWord.Length == word.Length - (i + 1)) {
							sb.Append(chr);
							sb.Append(remainderOfWord);
							return sb.ToString();
						}
					}
				}
				// Every candidate letter failed at this wildcard, so the whole branch fails.
				return null;
			} else {
				sb.Append(chr);
				nodePosition = GetNextNodePositionForCharacter(chr, node, nodePosition);
				if (nodePosition != -1) {
					node = _supers[nodePosition];
				} else {
					return null;
				}
			}
		}
		if ((node & _fullWordBit) != 0 || node == 0) return sb.ToString();
		return null;
	}

	/// <summary>
	/// A child's slot is the number of set letter bits up to and including x, minus one. Example:
	/// node bits {1, 4, 7} with x = 4 keep {1, 4}, count 2, slot 1.
	/// </summary>
	int GetNextNodePositionForCharacter(char c, long node, int nodePosition) {
		int x = _translatorChars[c];
		if ((node & (1L << x)) != 0) {
			long temp = node & _bitmasks[x];
			int ints = FastBitcount(temp) - 1;
			return _nodes[nodePosition][ints];
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Fills a 65536-entry table with the bit count of every 16-bit value; FastBitcount needs it
	/// before any lookup.
	/// </summary>
	static void InitializeBitcounts() {
		if (_bitcounts == null) {
			_bitcounts = new byte[65536];
		}
		for (int i = 0; i < 65536; i++) {
			_bitcounts[i] = SparseBitcount(i);
		}
	}

	/// <summary>
	/// Sums the table entries for the four 16-bit chunks; the masks keep each chunk in table range
	/// even after the sign-extending shift.
	/// </summary>
	static int FastBitcount(long testThis) {
		return _bitcounts[testThis & 0xffff] + _bitcounts[(testThis >> 16) & 0xffff] + _bitcounts[(testThis >> 32) & 0xffff] + _bitcounts[(testThis >> 48) & 0xffff];
	}

	static byte SparseBitcount(int testThis) {
		int c = 0;
		while (testThis != 0) {
			// Each step clears the lowest set bit, so the loop runs once per set bit.
			testThis &= testThis - 1;
			c++;
		}
		return (byte)c;
	}

	/// <summary>
	/// Depth-first walk that shares one StringBuilder: each letter is appended before recursing and
	/// removed afterwards. A child's true return means its prefix is a word, so the parent reports
	/// it; the starting node itself is never reported.
	/// </summary>
	bool FindNextWord(int nodePosition, char[] alphabet, StringBuilder sb, int maxWordLength, Action<string> onFoundWord) {

		long node = _supers[nodePosition];

		if (sb.Length < maxWordLength) {
			for (int i = 0; i < alphabet.Length; i++) {
				char chr = alphabet[i];
				int newNodePosition = GetNextNodePositionForCharacter(chr, node, nodePosition);
				if (newNodePosition != -1) {
					sb.Append(chr);
					if (FindNextWord(newNodePosition, alphabet, sb, maxWordLength, onFoundWord)) {
						onFoundWord(sb.ToString());
					}
					sb.Remove(sb.Length - 1, 1);
				}
			}
		}

		if ((node & _fullWordBit) != 0 || node == 0) {
			return true;
		} else {
			return false;
		}
	}
}
