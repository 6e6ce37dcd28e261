/*
 * Supplies the letters for the current language: a shuffle bag that hands out letters by
 * per-language counts, a points value for each letter, and the text each letter is shown as. The
 * shared Instance builds everything from Localization.language through TempInit, and
 * CreateShuffleBag rebuilds it with a given random source and language. Letters outside a–z are
 * stored as symbols such as '!' or '@' and turned into display strings like Ñ or Ä by the
 * replacements table; each Russian letter maps to a Cyrillic one. Sorted letter lists come from
 * the points table's keys and a language-aware comparison, and Serialize/Deserialize cover only
 * the bag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class LanguinisLetterDistributor
{
    public const char CHARACTER_NOT_AVAILABLE = '-';

    private static LanguinisLetterDistributor _instance;
    /// <summary>
    /// Created lazily on first access; the constructor reads Localization.language at that moment,
    /// and the tables keep that language until CreateShuffleBag or TempInit runs again.
    /// </summary>
    public static LanguinisLetterDistributor Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new LanguinisLetterDistributor();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Holds the letters still to be drawn; replaced wholesale by CreateShuffleBag and Deserialize.
    /// </summary>
    private ShuffleBag<char> _bag;
    /// <summary>
    /// Cached sorted result of GetLettersUsedInCurrentLanguage; null means not built yet, and
    /// CreateShuffleBag resets it so a language change is picked up.
    /// </summary>
    private char[] _characters;
    /// <summary>
    /// Letter to score; its keys are also the set of letters the language uses, read by HasLetter,
    /// both sorted lists and NumOfCharacersInCurrentLanguage.
    /// </summary>
    private Dictionary<char, int> _charToPoints = new Dictionary<char, int>();
    /// <summary>
    /// Stored character to display string, filled from GetCharacterReplacementsForLanguage.
    /// </summary>
    private Dictionary<char, string> _characterReplacements = new Dictionary<char, string>();
    /// <summary>
    /// Reused by GetWordWithProperCharacters so each call does not allocate a new builder.
    /// </summary>
    private StringBuilder _tempStringBuilder = new StringBuilder();

    private LanguinisLetterDistributor()
    {
        TempInit();
    }

    /// <summary>
    /// An unseeded System.Random gives different draws from run to run; callers that need a chosen
    /// generator pass it to CreateShuffleBag or SetRandomGeneratorInShuffleBag.
    /// </summary>
    private void TempInit()
    {
        CreateShuffleBag(new System.Random(), Localization.language);
    }

    private void InitializePointsAndShuffleBag(string language)
    {
		// Both tables are cleared first so letters of a previously loaded language do not linger;
		// the bag is not cleared here, which is why CreateShuffleBag makes a new one before
		// calling this.
		_charToPoints.Clear();
		_characterReplacements.Clear();

        // Each case sets a score per letter and then adds each letter to the bag with its count;
        // symbols stand for letters beyond a–z and are shown through the replacements table.
        switch(language)
        {
            case "English":
                _charToPoints['e'] = 1;
                _charToPoints['a'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['o'] = 1;
                _charToPoints['n'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['l'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['u'] = 1;
                _charToPoints['d'] = 2;
                _charToPoints['g'] = 2;
                _charToPoints['b'] = 3;
                _charToPoints['c'] = 3;
                _charToPoints['m'] = 3;
                _charToPoints['p'] = 3;
                _charToPoints['f'] = 4;
                _charToPoints['h'] = 4;
                _charToPoints['v'] = 4;
                _charToPoints['w'] = 4;
                _charToPoints['y'] = 4;
                _charToPoints['k'] = 5;
                _charToPoints['j'] = 8;
                _charToPoints['x'] = 8;
                _charToPoints['q'] = 10;
                _charToPoints['z'] = 10;

                // The English counts below add up to 98 letters.
                _bag.Add('e', 12);
                _bag.Add('a', 9);
                _bag.Add('i', 9);
                _bag.Add('o', 8);
                _bag.Add('n', 6);
                _bag.Add('r', 6);
                _bag.Add('t', 6);
                _bag.Add('l', 4);
                _bag.Add('s', 4);
                _bag.Add('u', 4);
                _bag.Add('d', 4);
                _bag.Add('g', 3);
                _bag.Add('b', 2);
                _bag.Add('c', 2);
                _bag.Add('m', 2);
                _bag.Add('p', 2);
                _bag.Add('f', 2);
                _bag.Add('h', 2);
                _bag.Add('v', 2);
                _bag.Add('w', 2);
                _bag.Add('y', 2);
                _bag.Add('k', 1);
                _bag.Add('j', 1);
                _bag.Add('x', 1);
                _bag.Add('q', 1);
                _bag.Add('z', 1);
            break;
            case "Spanish":
                _charToPoints['a'] = 1;
                _charToPoints['e'] = 1;
                _charToPoints['o'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['n'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['u'] = 1;
                _charToPoints['l'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['d'] = 2;
                _charToPoints['g'] = 2;
                _charToPoints['c'] = 3;
                _charToPoints['b'] = 3;
                _charToPoints['m'] = 3;
                _charToPoints['p'] = 3;
                _charToPoints['h'] = 4;
                _charToPoints['f'] = 4;
                _charToPoints['v'] = 4;
                _charToPoints['y'] = 4;
                _charToPoints['q'] = 5;
                _charToPoints['j'] = 8;
                // '!' is the letter displayed as Ñ.
                _charToPoints['!'] = 8;
                _charToPoints['x'] = 8;
                _charToPoints['z'] = 10;

                _bag.Add('a', 12);
                _bag.Add('e', 12);
                _bag.Add('o', 9);
                _bag.Add('i', 6);
                _bag.Add('s', 6);
                _bag.Add('n', 5);
                _bag.Add('r', 6);
                _bag.Add('u', 5);
                _bag.Add('l', 5);
                _bag.Add('t', 4);
                _bag.Add('d', 5);
                _bag.Add('g', 2);
                _bag.Add('c', 5);
                _bag.Add('b', 2);
                _bag.Add('m', 2);
                _bag.Add('p', 2);
                _bag.Add('h', 3);
                _bag.Add('f', 1);
                _bag.Add('v', 1);
                _bag.Add('y', 1);
                _bag.Add('q', 1);
                _bag.Add('j', 1);
                _bag.Add('!', 1);
                _bag.Add('x', 1);
                _bag.Add('z', 1);
            break;
            case "French":
                _charToPoints['e'] = 1;
                _charToPoints['a'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['n'] = 1;
                _charToPoints['o'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['u'] = 1;
                _charToPoints['l'] = 1;
                _charToPoints['d'] = 2;
                _charToPoints['m'] = 2;
                _charToPoints['g'] = 2;
                _charToPoints['b'] = 3;
                _charToPoints['c'] = 3;
                _charToPoints['p'] = 3;
                _charToPoints['f'] = 4;
                _charToPoints['h'] = 4;
                _charToPoints['v'] = 4;
                _charToPoints['j'] = 8;
                _charToPoints['q'] = 8;
                _charToPoints['k'] = 10;
                _charToPoints['w'] = 10;
                _charToPoints['x'] = 10;
                _charToPoints['y'] = 10;
                _charToPoints['z'] = 10;

                _bag.Add('e', 15);
                _bag.Add('a', 9);
                _bag.Add('i', 8);
                _bag.Add('n', 6);
                _bag.Add('o', 6);
                _bag.Add('r', 6);
                _bag.Add('s', 6);
                _bag.Add('t', 6);
                _bag.Add('u', 6);
                _bag.Add('l', 5);
                _bag.Add('d', 3);
                _bag.Add('m', 3);
                _bag.Add('g', 2);
                _bag.Add('b', 2);
                _bag.Add('c', 2);
                _bag.Add('p', 2);
                _bag.Add('f', 2);
                _bag.Add('h', 2);
                _bag.Add('v', 2);
                _bag.Add('j', 1);
                _bag.Add('q', 1);
                _bag.Add('k', 1);
                _bag.Add('w', 1);
                _bag.Add('x', 1);
                _bag.Add('y', 1);
                _bag.Add('z', 1);
            break;
            case "German":
                _charToPoints['e'] = 1;
                _charToPoints['n'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['u'] = 1;
                _charToPoints['a'] = 1;
                _charToPoints['d'] = 1;
                _charToPoints['h'] = 2;
                _charToPoints['g'] = 2;
                _charToPoints['l'] = 2;
                _charToPoints['o'] = 2;
                _charToPoints['m'] = 3;
                _charToPoints['b'] = 3;
                _charToPoints['w'] = 3;
                _charToPoints['z'] = 3;
                _charToPoints['c'] = 4;
                _charToPoints['f'] = 4;
                _charToPoints['k'] = 4;
                _charToPoints['p'] = 4;
                // '!', '@' and '#' are the letters displayed as Ä, Ö and Ü.
                _charToPoints['!'] = 6;
                _charToPoints['j'] = 6;
                _charToPoints['@'] = 6;
                _charToPoints['v'] = 6;
                _charToPoints['#'] = 8;
                _charToPoints['x'] = 8;
                _charToPoints['q'] = 10;
                _charToPoints['y'] = 10;

                _bag.Add('e', 15);
                _bag.Add('n', 9);
                _bag.Add('s', 7);
                _bag.Add('i', 6);
                _bag.Add('r', 6);
                _bag.Add('t', 6);
                _bag.Add('u', 6);
                _bag.Add('a', 5);
                _bag.Add('d', 4);
                _bag.Add('h', 4);
                _bag.Add('g', 3);
                _bag.Add('l', 3);
                _bag.Add('o', 3);
                _bag.Add('m', 4);
                _bag.Add('b', 2);
                _bag.Add('w', 1);
                _bag.Add('z', 1);
                _bag.Add('c', 2);
                _bag.Add('f', 2);
                _bag.Add('k', 2);
                _bag.Add('p', 1);
                _bag.Add('!', 1);
                _bag.Add('j', 1);
                _bag.Add('#', 1);
                _bag.Add('v', 1);
                _bag.Add('@', 1);
                _bag.Add('x', 1);
                _bag.Add('q', 1);
                _bag.Add('y', 1);
            break;
            case "Italian":
                _charToPoints['o'] = 1;
                _charToPoints['a'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['e'] = 1;
                _charToPoints['c'] = 2;
                _charToPoints['r'] = 2;
                _charToPoints['s'] = 2;
                _charToPoints['t'] = 2;
                _charToPoints['l'] = 3;
                _charToPoints['m'] = 3;
                _charToPoints['n'] = 3;
                _charToPoints['u'] = 3;
                _charToPoints['b'] = 5;
                _charToPoints['d'] = 5;
                _charToPoints['f'] = 5;
                _charToPoints['p'] = 5;
                _charToPoints['v'] = 5;
                _charToPoints['g'] = 8;
                _charToPoints['h'] = 8;
                _charToPoints['z'] = 8;
                _charToPoints['q'] = 10;

                _bag.Add('o', 15);
                _bag.Add('a', 14);
                _bag.Add('i', 12);
                _bag.Add('e', 11);
                _bag.Add('c', 6);
                _bag.Add('r', 6);
                _bag.Add('s', 6);
                _bag.Add('t', 6);
                _bag.Add('l', 5);
                _bag.Add('m', 5);
                _bag.Add('n', 5);
                _bag.Add('u', 5);
                _bag.Add('b', 3);
                _bag.Add('d', 3);
                _bag.Add('f', 3);
                _bag.Add('p', 3);
                _bag.Add('v', 3);
                _bag.Add('g', 2);
                _bag.Add('h', 2);
                _bag.Add('z', 2);
                _bag.Add('q', 1);
            break;
            case "Portuguese":
                _charToPoints['a'] = 1;
                _charToPoints['e'] = 1;
                _charToPoints['i'] = 1;
                _charToPoints['o'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['u'] = 1;
                _charToPoints['m'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['d'] = 2;
                _charToPoints['l'] = 2;
                _charToPoints['c'] = 2;
                _charToPoints['p'] = 2;
                _charToPoints['n'] = 3;
                _charToPoints['b'] = 3;
                // '!' is the letter displayed as Ç.
                _charToPoints['!'] = 3;
                _charToPoints['f'] = 4;
                _charToPoints['g'] = 4;
                _charToPoints['h'] = 4;
                _charToPoints['v'] = 4;
                _charToPoints['j'] = 5;
                _charToPoints['q'] = 6;
                _charToPoints['x'] = 8;
                _charToPoints['z'] = 8;

                _bag.Add('a', 14);
                _bag.Add('e', 11);
                _bag.Add('i', 10);
                _bag.Add('o', 10);
                _bag.Add('s', 8);
                _bag.Add('u', 7);
                _bag.Add('m', 6);
                _bag.Add('r', 6);
                _bag.Add('t', 5);
                _bag.Add('d', 5);
                _bag.Add('l', 5);
                _bag.Add('c', 4);
                _bag.Add('p', 4);
                _bag.Add('n', 4);
                _bag.Add('b', 3);
                _bag.Add('!', 2);
                _bag.Add('f', 2);
                _bag.Add('g', 2);
                _bag.Add('h', 2);
                _bag.Add('v', 2);
                _bag.Add('j', 2);
                _bag.Add('q', 1);
                _bag.Add('x', 1);
                _bag.Add('z', 1);	
            break;
            case "Russian":
                // Russian scores are keyed by stored Latin letters and symbols, each displayed as
                // the Cyrillic letter from GetCharacterReplacementsForLanguage; for example 'p'
                // shows as О and 'f' as Е.
                _charToPoints['p'] = 1;
                _charToPoints['a'] = 1;
                _charToPoints['f'] = 1;
                _charToPoints['j'] = 1;
                _charToPoints['o'] = 1;
                _charToPoints['r'] = 1;
                _charToPoints['s'] = 1;
                _charToPoints['t'] = 1;
                _charToPoints['c'] = 1;
                _charToPoints['e'] = 2;
                _charToPoints['l'] = 2;
                _charToPoints['m'] = 2;
                _charToPoints['q'] = 2;
                _charToPoints['u'] = 2;
                _charToPoints['n'] = 2;
                _charToPoints['b'] = 3;
                _charToPoints['d'] = 3;
                _charToPoints['$'] = 3;
                _charToPoints['&'] = 3;
                _charToPoints['#'] = 4;
                _charToPoints['k'] = 4;
                _charToPoints['i'] = 5;
                _charToPoints['h'] = 5;
                _charToPoints['w'] = 5;
                _charToPoints['x'] = 5;
                _charToPoints['y'] = 5;
                _charToPoints['z'] = 8;
                _charToPoints['%'] = 8;
                _charToPoints['^'] = 8;
                _charToPoints['v'] = 10;
                _charToPoints['!'] = 10;
                _charToPoints['@'] = 10;

                _bag.Add('p', 10);
                _bag.Add('a', 8);
                _bag.Add('f', 9);
                _bag.Add('j', 5);
                _bag.Add('o', 5);
                _bag.Add('r', 5);
                _bag.Add('s', 5);
                _bag.Add('t', 5);
                _bag.Add('c', 4);
                _bag.Add('e', 4);
                _bag.Add('l', 4);
                _bag.Add('m', 4);
                _bag.Add('q', 4);
                _bag.Add('u', 4);
                _bag.Add('n', 3);
                _bag.Add('b', 2);
                _bag.Add('d', 2);
                _bag.Add('$', 2);
                _bag.Add('&', 2);
                _bag.Add('#', 2);
                _bag.Add('k', 1);
                _bag.Add('i', 2);
                _bag.Add('h', 1);
                _bag.Add('w', 1);
                _bag.Add('x', 1);
                _bag.Add('y', 1);
                _bag.Add('z', 1);
                _bag.Add('%', 1);
                _bag.Add('^', 1);
                _bag.Add('v', 1);
                _bag.Add('!', 1);
                _bag.Add('@', 1);
            break;
            default:
                // An unknown language logs an error and pauses play in the editor through
                // Debug.Break, leaving both tables empty and adding nothing to the bag.
                Debug.LogError("Language not supported " + Localization.language);
                Debug.Break();
            break;
        }

        // Replacements are taken for Localization.language rather than for the language parameter,
        // so the two tables describe the same language only when callers pass the current one.
        _characterReplacements = GetCharacterReplacementsForLanguage(Localization.language);
    }

    public char GetNextLetter()
    {
        // Draws the next letter from the bag using whatever Random it currently holds.
        return _bag.Next();
    }

    public int GetPointsForLetter(char letter)
    {
        // The Dictionary indexer throws KeyNotFoundException for a letter the language does not
        // use; HasLetter checks first. Example: with English loaded, 'q' gives 10 while '!'
        // throws.
        return _charToPoints[letter];
    }

    public bool HasLetter(char letter)
    {
        return _charToPoints.ContainsKey(letter);
    }

    public void CreateShuffleBag(System.Random random, string language)
    {
        // Replaces the bag with a new one on the given Random and clears the cached letter list
        // before points, counts and replacements are reloaded for language.
        _bag = new ShuffleBag<char>(100, random);
		_characters = null;

        InitializePointsAndShuffleBag(language);
    }

    public void SetRandomGeneratorInShuffleBag(System.Random random)
    {
        // Swaps only the random source; the letters left in the bag stay as they are.
        _bag.random = random;
    }

    public void Serialize(BinaryWriter b)
    {
        // Writes only the bag; points and replacements are not saved, so Deserialize relies on the
        // tables already built for the same language.
        _bag.Serialize(b, false);
    }

    public void Deserialize(BinaryReader b)
    {
        // Replaces the bag with the one read, leaving points, replacements and the cached letter
        // list untouched.
        _bag = ShuffleBag<char>.Deserialize(b);
    }

	public char[] GetLettersUsedInCurrentLanguage()
	{
		// Built once per bag creation: the points keys are copied and sorted, since Dictionary key
		// order is not sorted. The cached array itself is returned, so every caller shares it.
		if(_characters == null)
		{
			_characters = new char[_charToPoints.Keys.Count];
			int index = 0;
			foreach(var key in _charToPoints.Keys)
			{
				_characters[index] = key;
				index++;
			}
			Array.Sort (_characters, CompareCharactersAccordingToLanguage);
		}
		return _characters;
	}

    /// <summary>
    /// Orders characters alphabetically but moves each stored symbol to the place of the letter it
    /// is shown as, by remapping both operands and then subtracting their codes.
    /// </summary>
    int CompareCharactersAccordingToLanguage(char a, char b)
    {
		// Equal characters return 0 before any remapping.
		if(a == b)	return 0;
		if(Localization.language == "Spanish")
		{
			// Spanish: every code above 'n' moves up by one, freeing 'o' for '!', so Ñ sorts
			// between n and o. Example: 'n' vs '!' gives 'n' - 'o' = -1, and '!' vs 'o' gives 'o'
			// - 'p' = -1.
			if(b > 'n') b++;
			if(a > 'n') a++;
			
			// The shift runs before '!' becomes 'o'; in the other order the new 'o' would also
			// shift to 'p' and compare equal to the real 'o'.
			if(a == '!') a = 'o';
			if(b == '!') b = 'o';
		}
		else if(Localization.language == "Portuguese")
		{
			// Portuguese: the same idea with the gap at 'd', so Ç sorts between c and d; for
			// example '!' vs 'd' gives 'd' - 'e' = -1.
			if(b > 'c') b++;
			if(a > 'c') a++;
			
			if(a == '!') a = 'd';
			if(b == '!') b = 'd';
		}
		else
		{
			// Other languages: the symbols map to the codes just after 'z' ('{' is 'z' + 1),
			// giving the order ! @ # $ % ^ & after all letters; for Russian this puts Щ, Ъ, Ы, Ь,
			// Э, Ю, Я after Ш, as in the replacement table.
			if(a == '!') a = '{';
			if(b == '!') b = '{';			
			if(a == '@') a = '|';
			if(b == '@') b = '|';			
			if(a == '#') a = '}';
			if(b == '#') b = '}';			
			if(a == '$') a = '~';
			if(b == '$') b = '~';			
			if(a == '%') a = '\x007F';
			if(b == '%') b = '\x007F';			
			if(a == '^') a = '\x0080';
			if(b == '^') b = '\x0080';			
			if(a == '&') a = '\x0081';
			if(b == '&') b = '\x0081';
		}
		
        // Both operands are chars, so the difference is a small int: negative sorts a first and
        // positive sorts b first.
        return (int)(a - b);
    }

	public void OverrideLetterDistribution(char c, int amount)
	{
		// c is removed before being added again with amount, so the count set here is not stacked
		// on the old entries; the points table is left as it is, so GetPointsForLetter throws for
		// a c the language has no score for.
		_bag.Remove(c);
		_bag.Add (c, amount);
	}

	public string GetCharacterToDisplay(char c)
	{
		// Uses the language's replacement when there is one, otherwise the upper-cased character.
		// Example: with German loaded, '!' gives "Ä" and 'b' gives "B".
		if(_characterReplacements.ContainsKey(c))
		{
			return _characterReplacements[c];
		}
		return c.ToString ().ToUpper ();
	}

	public string GetWordWithProperCharacters(string s)
	{
		// A null word yields an empty string instead of throwing.
		if(s == null)
		{
			return string.Empty;
		}
		
		s.ToLower();
		// English words are returned as passed in, without the per-character mapping and
		// upper-casing used for other languages.
		if(Localization.language == "English")
		{
			return s;
		}
		
        // Setting Length to 0 empties the shared builder before it is reused.
        _tempStringBuilder.Length = 0;
        
        for(int i = 0; i < s.Length; i++)
        {
            // Example: Spanish "ni!o" becomes "NIÑO", since 'n', 'i' and 'o' are upper-cased and
            // '!' is replaced.
            _tempStringBuilder.Append(GetCharacterToDisplay(s[i]));
        }
        return _tempStringBuilder.ToString();
	}

	/// <summary>
	/// Returns a new dictionary on each call; languages without extra letters yield an empty one,
	/// as does an unknown language after the error is logged and play is paused.
	/// </summary>
	public Dictionary<char, string> GetCharacterReplacementsForLanguage(string language)
	{
		Dictionary<char,string> dictionary = new Dictionary<char, string>();
		
		switch(language)
		{
			case "English":
			break;
			case "Spanish":
				// Adding a char to "" gives a one-character string.
				dictionary['!']		= 'Ñ' + "";
			break;
			case "French":
			break;
			case "German":
				dictionary['!']		= 'Ä' + "";
				dictionary['@']		= 'Ö' + "";
				dictionary['#']		= 'Ü' + "";
			break;
			case "Italian":
			break;
			case "Portuguese":
				dictionary['!']		= 'Ç' + "";
			break;
			case "Russian":
				dictionary['a']		= 'А' + "";
				dictionary['b']		= 'Б' + "";
				dictionary['c']		= 'В' + "";
				dictionary['d']		= 'Г' + "";
				dictionary['e']		= 'Д' + "";
				dictionary['f']		= 'Е' + "";
				dictionary['h']		= 'Ж' + "";
				dictionary['i']		= 'З' + "";
				dictionary['j']		= 'И' + "";
				dictionary['k']		= 'Й' + "";
				dictionary['l']		= 'К' + "";
				dictionary['m']		= 'Л' + "";
				dictionary['n']		= 'М' + "";
				dictionary['o']		= 'Н' + "";
				dictionary['p']		= 'О' + "";
				dictionary['q']		= 'П' + "";	
				dictionary['r']		= 'Р' + "";
				dictionary['s']		= 'С' + "";
				dictionary['t']		= 'Т' + "";
				dictionary['u']		= 'У' + "";
				dictionary['v']		= 'Ф' + "";
				dictionary['w']		= 'Х' + "";
				dictionary['x']		= 'Ц' + "";
				dictionary['y']		= 'Ч' + "";
				dictionary['z']		= 'Ш' + "";
				dictionary['!']		= 'Щ' + "";
				dictionary['@']		= 'Ъ' + "";
				dictionary['#']		= 'Ы' + "";
				dictionary['$']		= 'Ь' + "";
				dictionary['%']		= 'Э' + "";
				dictionary['^']		= 'Ю' + "";
				dictionary['&']		= 'Я' + "";
			break;
			default:
				Debug.LogError("Language not supported " + Localization.language);
				Debug.Break();
			break;
		}
		
		
		return dictionary;
	}
	
	/// <summary>
	/// Rebuilds the tables through TempInit before reading; the bag in use is kept as it was.
	/// An index past the last letter gives CHARACTER_NOT_AVAILABLE. The order matches
	/// GetLettersUsedInCurrentLanguage.
	/// </summary>
	public char GetCurrentLanguageCharacterAtIndex(int index)
	{
		// TempInit also nulls _characters and rebuilds the tables for Localization.language,
		// replacing any language passed earlier to CreateShuffleBag, so the next
		// GetLettersUsedInCurrentLanguage call sorts again.
		var bagInUse = _bag;
		TempInit();
		_bag = bagInUse;
		var charsUsed = _charToPoints.Keys;
		// A negative index passes this check and throws on the array access below.
		if(index >= charsUsed.Count)
		{
			return CHARACTER_NOT_AVAILABLE;
		}
		// Sorted afresh on each call rather than read from the _characters cache.
		char[] characters = new char[charsUsed.Count];
		charsUsed.CopyTo(characters, 0);
		Array.Sort(characters, CompareCharactersAccordingToLanguage);
		return characters[index];
	}

	/// <summary>
	/// Counts the letters that have a score, for example 26 for English and 21 for Italian.
	/// </summary>
	public int NumOfCharacersInCurrentLanguage { get { return _charToPoints.Count; } }
}
