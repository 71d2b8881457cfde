/*
 * Lexicon turns text templates with {…} placeholders into readable names or codes. Its tag sets
 * hold coded tags, and the set coded TEMPLATE stores template texts under their code.
 * TemplateToken.ParseTemplate splits a template into tokens. Each token resolves its expression
 * against a dictionary of Specifiers, either to the raw value (code path) or, through Find, to the
 * matching tag's Name (name path), and can also resolve as a member path on a context object.
 * EvaluateNameTemplateString repeats these passes until the text stops changing, expanding nested
 * TEMPLATE tags, then tidies words and spaces; EvaluateCodeTemplateString does a single pass.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Dravoto.Models.VocabularyModels
{
    [DataContract]
    [SQLite.Table("Lexicon")]
    public class Lexicon : INamedEntity, ICodedEntity, IParentEntity
    {
        #region Tokeni citata
        /// <summary>
        /// One {…} placeholder. A leading ? makes an unresolved token vanish instead of staying as
        /// raw text. The part before the first : is the expression, which may list alternatives
        /// separated by |, and the part after it becomes a String.Format pattern.
        /// </summary>
        public class TemplateToken
        {
            /// <summary>
            /// Matches a brace pair whose inside holds only letters, digits, underscores,
            /// whitespace and the listed punctuation, so a placeholder never contains another
            /// brace.
            /// </summary>
            private static string TemplateTokenMatchPattern = @"\{([??:\^\-\.\\[\]\s\;\=\'""\&()#|a-z|A-Z|_|0-9]*)\}";
            public string RawText { get; private set; }
            public string Expression { get; private set; }
            public string Format { get; private set; }

            public bool IsOptional { get; private set; }

            public TemplateToken(string token)
            {
                RawText = token;
                // The token is expected to come from the match pattern, so it starts with { and
                // ends with }, and stripping one character at each end leaves the inside.
                string matchVal = token.Substring(1, token.Length - 2);
                if (matchVal.StartsWith("?"))
                {
                    IsOptional = true;
                    matchVal = matchVal.Substring(1);
                }
                //Ima formatiranje
                if (matchVal.Contains(":"))
                {
                    // Only the first : splits the token, so the format part may itself contain
                    // colons.
                    Expression = matchVal.Substring(0, matchVal.IndexOf(':'));
                    string fmt = matchVal.Substring(matchVal.IndexOf(':') + 1);
                    // Carets mark where the value goes. For example, {?NOUN:the ^} gives
                    // Expression NOUN and Format "the {0}". With two carets, {N:^D3^ items} gives
                    // "{0:D3} items", and the text between the first and last caret becomes the
                    // format specifier.
                    if (fmt.Contains("^"))
                    {
                        int i = fmt.IndexOf("^");
                        int j = fmt.LastIndexOf("^");
                        if (i == j)
                        {
                            fmt = fmt.Replace("^", "{0}");
                        }
                        else
                        {
                            String formatSpec = fmt.Substring(i + 1, (j - i) - 1);
                            // The greedy pattern spans from the first caret to the last, the same
                            // positions i and j used to cut formatSpec.
                            fmt = Regex.Replace(fmt, @"\^.*\^", "{0:" + formatSpec + "}");
                        }
                    }
                    else
                    {
                        // With no caret the value is appended, so a format of "the " becomes "the
                        // {0}".
                        fmt = fmt + "{0}";
                    }
                    Format = fmt;
                }
                else
                {
                    Expression = matchVal;
                }

            }
            /// <summary>
            /// Tokens come back in order of appearance, one per match, so a placeholder written
            /// twice appears twice in the list.
            /// </summary>
            public static List<TemplateToken> ParseTemplate(String template)
            {
                var templateTokens = new List<TemplateToken>();
                MatchCollection matches = Regex.Matches(template, TemplateTokenMatchPattern, RegexOptions.IgnoreCase);
                foreach (Match match in matches)
                {
                    var token = new TemplateToken(match.Value);
                    templateTokens.Add(token);
                }
                return templateTokens;
            }

            /// <summary>
            /// Zamena vrednosti tokena sa kodom pojma do prvog ekvivalenta 
            /// </summary>
            /// <param name="dict">Prazan ili postojeći rečnik specifikacija</param>
            /// <returns></returns>
            public String EvaluateCode(Dictionary<String, Specifier> dict)
            {
                // Starts from the raw text, so a required token with no value leaves the
                // placeholder untouched; an optional one becomes empty instead.
                String val = RawText;
                String r = "";
                //Izraze razdvojene |
                if (Expression.Contains("|"))
                {
                    // Alternatives are tried left to right, each first as written and then
                    // upper-cased, and the first key found wins. For adj|NOUN with only ADJ in the
                    // dictionary, adj misses, ADJ hits and its value is used.
                    foreach (var ex in Expression.Split('|'))
                    {
                        Specifier specResult = null;
                        if (dict.TryGetValue(ex, out specResult))
                        {
                            r = specResult.Value;
                            break;
                        }
                        if (dict.TryGetValue(ex.ToUpper(), out specResult))
                        {
                            r = specResult.Value;
                            break;
                        }
                    }
                }
                else
                {
                    Specifier specResult = null;
                    if (dict.TryGetValue(Expression, out specResult))
                    {
                        r = specResult.Value;
                    }
                    else if (dict.TryGetValue(Expression.ToUpper(), out specResult))
                    {
                        r = specResult.Value;
                    }

                }
                // A found value that is empty counts as not found for a required token.
                if (IsOptional || !String.IsNullOrEmpty(r))
                {
                    val = r;

                }
                return val;
            }

            /// <summary>
            /// Zamena vrednosti tokena sa kodom pojma do prvog ekvivalenta 
            /// </summary>
            /// <param name="dict">Prazan ili postojeći rečnik specifikacija</param>
            /// <returns></returns>
            public String EvaluateFormattedCode(Dictionary<String, Specifier> dict, String format = "")
            {
                String val = RawText;
                String r = EvaluateCode(dict);
                // A result equal to RawText means the token stayed unresolved, so no format is
                // applied. A non-empty format argument overrides the parsed Format. With Format
                // "the {0}" and value "cat" the result is "the cat", while an empty value (an
                // optional miss) gives "" without the surrounding format text.
                if (r != RawText)
                {
                    if (String.IsNullOrEmpty(format))
                    {
                        format = Format;
                    }
                    if (!String.IsNullOrEmpty(format) && !String.IsNullOrEmpty(r))
                    {
                        val = String.Format(format, r);
                    }
                    else
                    {
                        val = r;
                    }
                }
                return val;
            }


            /// <summary>
            /// Zamena vrednosti tokena sa imenom pojma do prvog ekvivalenta
            /// </summary>
            /// <param name="dict">Prazan ili postojeći rečnik specifikacija</param>
            /// <returns></returns>
            public String EvaluateName(Lexicon lexicon, Dictionary<String, Specifier> dict)
            {
                // Uses the same lookup order as EvaluateCode, but the key found is passed to
                // LexiconEntryName, which turns the specifier's value into the matching tag's Name
                // when the lexicon holds one.
                String val = RawText;
                String r = "";
                //Izraze razdvojene |
                if (Expression.Contains("|"))
                {
                    foreach (var ex in Expression.Split('|'))
                    {
                        Specifier specResult = null;
                        if (dict.TryGetValue(ex, out specResult))
                        {
                            r = lexicon.LexiconEntryName(ex, dict);
                            break;
                        }
                        if (dict.TryGetValue(ex.ToUpper(), out specResult))
                        {
                            r = lexicon.LexiconEntryName(ex.ToUpper(), dict);
                            break;
                        }
                    }
                }
                else
                {
                    Specifier specResult = null;
                    if (dict.TryGetValue(Expression, out specResult))
                    {
                        r = lexicon.LexiconEntryName(Expression, dict);
                    }
                    else if (dict.TryGetValue(Expression.ToUpper(), out specResult))
                    {
                        r = lexicon.LexiconEntryName(Expression.ToUpper(), dict);
                    }

                }
                if (IsOptional || !String.IsNullOrEmpty(r))
                {
                    val = r;

                }
                return val;
            }

            public String EvaluateFormattedName(Lexicon lexicon,Dictionary<String, Specifier> dict, String format = "")
            {
                String val = RawText;
                String r = EvaluateName(lexicon, dict);
                if (r != RawText)
                {
                    if (String.IsNullOrEmpty(format))
                    {
                        format = Format;
                    }
                    if (String.IsNullOrEmpty(format) || String.IsNullOrEmpty(r))
                    {
                        val = r;
                    }
                    else
                    {
                        // A format starting with [ holds a value map such as [masc='';fem=ova]{0}.
                        // Entries are split on ; and each on =, and the first entry whose left
                        // side equals the value (ignoring case) replaces it. Quotes around the
                        // right side are stripped, and an empty, '' or "" right side empties the
                        // value. The pattern used afterwards is the text after the first ]. The
                        // format needs a closing ], and a matching entry needs an =.
                        if (format.StartsWith("["))
                        {
                            string colName = format.Substring(1, format.IndexOf("]") - 1);
                            string[] cols = colName.Split(';');
                            if (cols != null)
                            {
                                foreach (string item in cols)
                                {
                                    string[] colData = item.Split('=');
                                    if (string.Compare(colData[0].Trim(), r, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        string targetVal = colData[1].Trim();
                                        if (String.IsNullOrEmpty(targetVal) || targetVal == "''" || targetVal == "\"\"")
                                        {
                                            r = "";
                                        }
                                        else if ((targetVal.StartsWith("\"") && targetVal.EndsWith("\"")) ||
                                            (targetVal.StartsWith("'") && targetVal.EndsWith("'")))
                                        {
                                            r = targetVal.Substring(1, targetVal.Length - 2);
                                        }
                                        else
                                        {
                                            r = targetVal;
                                        }
                                        break;
                                    }
                                }
                            }
                            format = format.Substring(format.IndexOf("]") + 1);

                        }
                        // An empty value drops the whole token, format text included; with the map
                        // above, masc yields "" and fem yields "ova".
                        if (string.IsNullOrEmpty(r))
                        {
                            val = "";
                        }
                        else
                        {
                            val = String.Format(format, r);
                        }
                    }
                }
                return val;
            }

            /// <summary>
            /// Vraća vrednost atributa context klase koji se izračunava kao a.b ili a.b().c.d() itd.
            /// </summary>
            /// <param name="memberKey"></param>
            /// <returns></returns>
            public object EvaluateMember(object context, string memberKey = "")
            {
                // The member path defaults to the token's expression; resolving it is left to the
                // MemberValue extension on the context.
                if (String.IsNullOrEmpty(memberKey))
                {
                    memberKey = Expression;
                }
                return context.MemberValue(memberKey);
            }

            /// <summary>
            /// Vraća vrednost atributa context klase koji se izračunava kao a.b ili a.b().c.d() koja je dodatno formatirana.
            /// </summary>
            /// <param name="memberKey"></param>
            /// <returns></returns>
            public string EvaluateFormattedMember(object context, string memberKey = "", string format = "")
            {
                // Empty arguments fall back to the token's own Expression and Format before
                // FormattedMemberValue resolves and formats the path on the context.
                if (String.IsNullOrEmpty(memberKey))
                {
                    memberKey = Expression;
                }
                if (String.IsNullOrEmpty(format))
                {
                    format = Format;
                }
                return context.FormattedMemberValue(memberKey, format);
            }
        }
        #endregion

        #region Konstruktori
        public Lexicon()
        {
            // Starts empty so AddChild and Find work on a new lexicon.
            TagSets = new HashSet<TagSet>();
        }
        #endregion

        #region Svojstva

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Nullable, so the stored column can hold no subject book.
        /// </summary>
        [Column("_subjectBookId")]
        public int? SubjectBookId { get; set; }

        /// <summary>
        /// Kategorija gradiva kojoj pripada ovaj model
        /// </summary>
        [DataMember]
        [Ignore]
        public virtual SubjectBook SubjectBook { get; set; }

        /// <summary>
        /// Šeme pojmova koje se nalaze u ovom citatu.
        /// </summary>
        [DataMember(Name = "LexiconEntrySets")]
        [Ignore]
        public virtual ICollection<TagSet> TagSets { get; set; }

        #endregion

        #region Metode

        /// <summary>
        /// Sets are matched by Code and tags by Code, both ignoring case under the current culture.
        /// If several sets share the code, they are searched in order until one holds the tag; the
        /// result is null when none does.
        /// </summary>
        public Tag Find(String setRef, String itemRef)
        {
            Tag r = null;
            foreach (var tagSet in TagSets)
            {
                if (string.Compare(tagSet.Code, setRef, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    foreach (var item in tagSet.Tags)
                    {
                        if (string.Compare(item.Code, itemRef, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            r = item;
                            break;
                        }
                    }
                } 
                if(r != null) { break; }
            }
            return r;
        }
        public Tag FindByName(String setRef, String itemName)
        {
            Tag r = null;
            foreach (var tagSet in TagSets)
            {
                if (string.Compare(tagSet.Code, setRef, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    foreach (var item in tagSet.Tags)
                    {
                        // Underscores and spaces count as equal here, so "dark_blue" finds a tag
                        // named "Dark blue".
                        if (string.Compare(item.Name.Replace('_', ' '), itemName.Replace('_', ' '), StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            r = item;
                            break;
                        }
                    }
                }
                if (r != null) { break; }
            }
            return r;
        }
        /// <summary>
        /// Returns the first set whose Code matches ignoring case, or null.
        /// </summary>
        public TagSet FindSet(string setRef)
        {
            TagSet r = null;
            foreach (var tagSet in TagSets)
            {
                if (string.Compare(tagSet.Code, setRef, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    r = tagSet;
                    break;
                }
            }
            return r;
        }
        /// <summary>
        /// Returns "" when the key is missing. Otherwise the key doubles as a set code and the
        /// specifier's value as a tag code. With GENDER=F and a GENDER set holding tag F named
        /// "feminine", the result is "feminine"; with no such tag it is the raw value F.
        /// </summary>
        private String LexiconEntryName(String key, Dictionary<String, Specifier> dict)
        {
            String val = "";
            Specifier spec = null;
            String result = null;

            if (dict.TryGetValue(key, out spec))
            {
                result = spec.Value;
                var tag = Find(key, result);
                if (tag != null)
                {
                    result = tag.Name;
                }
                val = result;
            }
            return val;
        }
        /// <summary>
        /// String.Replace swaps every occurrence, so a placeholder written twice gets the same
        /// value; the result is trimmed.
        /// </summary>
        private String CodeFromTemplate(String template, Dictionary<String, Specifier> dict)
        {
            string r = template;
            foreach (var token in TemplateToken.ParseTemplate(template))
            {
                var newVal = token.EvaluateFormattedCode(dict);
                r = r.Replace(token.RawText, newVal);
            }
            return r.Trim();
        }
        /// <summary>
        /// Works like CodeFromTemplate but resolves tags to names; unresolved required tokens stay
        /// as raw text for later passes.
        /// </summary>
        private String NameFromTemplate(String template, Dictionary<String, Specifier> dict)
        {
            string r = template;
            foreach (var token in TemplateToken.ParseTemplate(template))
            {
                var newVal = token.EvaluateFormattedName(this, dict);
                r = r.Replace(token.RawText, newVal);
            }
            return r.Trim();
        }
        public static String RemoveDuplicatedWords(String text)
        {
            // This removes back-to-back repeats of a whole word and its trailing space. "the the
            // cat" becomes "the cat", while "main in hall" keeps both words. Only words followed
            // by whitespace match, so a repeat at the end of the text stays.
            string pattern = @"\b(\w+\s)(\1)";
            for (Match match = Regex.Match(text, pattern); match.Success; match = match.NextMatch())
            {
                // Half the match is one copy of the word plus its space. Every copy of the pair
                // that starts a word is replaced, not just this match position.
                text = Regex.Replace(text, @"\b" + Regex.Escape(match.Value), match.Value.Substring(match.Value.Length / 2));
            }
            return text;
        }
        /// <summary>
        /// Repeats until no double space is left, so "a    b" shrinks to "a  b" and then to "a b";
        /// tabs and other whitespace are left as they are.
        /// </summary>
        private String RemoveExtraSpaces(String text)
        {
            text = text.Trim();
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }
            return text;
        }
        /// <summary>
        /// The template text is the Name of the tag with code templateKey in the TEMPLATE set; an
        /// unknown key gives "" without evaluating anything.
        /// </summary>
        public String EvaluateNameTemplate(object context, string templateKey, Dictionary<string, Specifier> dict)
        {
            string r = "";
            var tag = Find("TEMPLATE", templateKey);
            if (tag != null)
            {
                r = EvaluateNameTemplateString(context, tag.Name, dict);
            }
            return r;
        }
        public String EvaluateNameTemplateString(object context, string template, Dictionary<string, Specifier> dict, bool replaceUnderscores = true)
        {
            string r = "";
            var originalTemplate = template;
            var lastTemplate = template;
            var done = false;
            var cnt = 20;
            // Each round first resolves specifier tokens to names, then tries the remaining tokens
            // as member paths on the context. Failing that, it splices in the TEMPLATE tag named
            // by the token's expression, and the next round expands that tag's own tokens. A token
            // that none of these resolve stays as raw text.
            while (!done)
            {
                template = NameFromTemplate(template, dict);
                foreach (var token in TemplateToken.ParseTemplate(template))
                {
                    var newVal = token.EvaluateFormattedMember(context);
                    if (!string.IsNullOrEmpty(newVal))
                    {
                        template = template.Replace(token.RawText, newVal);
                    }
                    else
                    {
                        var tag = Find("TEMPLATE", token.Expression);
                        if (tag != null)
                        {
                            template = template.Replace(token.RawText, tag.Name);
                        }
                    }
                }
                // A round that changes nothing ends the loop. cnt counts changing rounds down from
                // 20, so the twentieth round that still alters the text throws, which stops a
                // self-referencing TEMPLATE tag.
                if (String.Compare(lastTemplate, template) == 0)
                {
                    done = true;
                }
                else
                {
                    lastTemplate = template;
                    cnt--;
                }
                if (cnt == 0)
                {
                    throw new System.Exception(String.Format("Failed to evaluate template {0} after 20 tries. Check for circular references.", originalTemplate));
                }
            }
            // Duplicates are removed before spaces are collapsed and underscores replaced, so
            // dark_blue still counts as one word when repeated. The space collapse then closes
            // gaps left by tokens that became empty.
            r = RemoveExtraSpaces(RemoveDuplicatedWords(template.Trim()));
            if (replaceUnderscores)
            {
                r = r.Replace("_", " ");
            }
            return r;
        }
        public String EvaluateCodeTemplate(object context, string templateKey, Dictionary<string, Specifier> dict)
        {
            string r = "";
            var tag = Find("TEMPLATE", templateKey);
            if (tag != null)
            {
                r = EvaluateCodeTemplateString(context, tag.Name, dict);
            }
            return r;
        }
        /// <summary>
        /// A single pass with no TEMPLATE expansion and no word or space cleanup: specifier codes
        /// first, then member paths on the context. Tokens that are still unresolved keep their raw
        /// text.
        /// </summary>
        public String EvaluateCodeTemplateString(object context, string template, Dictionary<string, Specifier> dict)
        {
            string r = "";
            template = CodeFromTemplate(template, dict);
            foreach (var token in TemplateToken.ParseTemplate(template))
            {
                var newVal = token.EvaluateFormattedMember(context);
                if (!string.IsNullOrEmpty(newVal))
                {
                    template = template.Replace(token.RawText, newVal);
                }
            }
            r = template;
            return r;
        }

        #endregion

        #region Povezivanje

        public IEntity GetChild(int i)
        {
            // Index 0 is the subject book and the tag sets follow from index 1. ElementAt is the
            // CollectionExtensions one, so an index past the end gives null.
            if (i == 0)
            {
                return SubjectBook;
            }
            else
            {
                return TagSets.ElementAt(i - 1);
            }
        }
        public IList<IEntity> Children { get { throw new NotImplementedException(); } }

        public void AddChild(IEntity child)
        {
            // A SubjectBook becomes the single book and fills SubjectBookId. A TagSet is added and
            // its Lexicon back-reference is set. Other entities are ignored.
            if (child is SubjectBook)
            {
                SubjectBook = child as SubjectBook;
                SubjectBookId = SubjectBook.Id;
            }
            else if (child is TagSet)
            {
                var tagSet = child as TagSet;
                TagSets.Add(tagSet);
                tagSet.Lexicon = this;
            }
        }

        public void AddChildren(IEnumerable<IEntity> children)
        {
            // Only the first element is checked, so when it is a TagSet every element is expected
            // to be one, both for the cast and for the Parent assignment.
            if (children.ElementAt(0) != null && children.ElementAt(0) is TagSet)
            {
                TagSets.AddRange(System.Linq.Enumerable.Cast<TagSet>(children));
                foreach (var child in children)
                {
                    ((IChildEntity)child).Parent = this;
                }
            }
        }

        public void RemoveChild(IEntity child)
        {
            throw new NotImplementedException();
        }

        public void RemoveChildren(ICollection<IEntity> children)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
