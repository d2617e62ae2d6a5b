/*
 * Builds two grammars from a domain model: a parsing grammar for recognising questions and an
 * example grammar for producing sample phrasings. The constructor fills the fine noun number tags
 * and creates an inflector, then Generate runs four passes: words, entities, relations and
 * closed-class forms. Each pass creates Production objects and sends them through AddProduction to
 * one or both grammars. Passes refer to one another's nonterminals by calling
 * NLINonterminal.Create again with the same name, tag and entity name. After each grammar is
 * augmented and pruned, frame productions are added to the parsing grammar, and their nonterminals
 * are expanded in the example grammar.
 */
namespace Jalrelix.GrammarGeneration 
{
	using System;
	using System.Collections.Generic;

	using Custom = Jalrelix.Utility;

	using Jalrelix.DomainModelling;
	using Jalrelix.SemanticsBuilding;
	using Jalrelix.QuestionSemantics;
	using Jalrelix.Reasoning;
	using Jalrelix.Logic;
	using Jalrelix.Parsing;
	using Jalrelix.Syntax;
	using Jalrelix.Aggregators;
    using Jalrelix.Utility;

	/// <summary>
	/// All generation happens inside the constructor, so ParsingGrammar and ExampleGrammar are
	/// already filled once an instance exists. The class keeps the domain model, config, inflector
	/// and both grammars as shared state for every generation method.
	/// </summary>
	public class GrammarGenerator
	{
		/// <summary>
		/// Collapses one of the six fine noun number tags to the coarse Singular or Plural tag used
		/// on NP, RelC and RelVP symbols, so determiners and verbs agree only on number. For
		/// example, UnitsOfMass maps to Plural and Particular maps to Singular. Callers must pass
		/// only the fine tags listed in the constructor.
		/// </summary>
		public NLINonterminalTagEnum CoarseNumberTag(NLINonterminalTagEnum fineNumberTag)
		{
			switch (fineNumberTag)
			{
					case NLINonterminalTagEnum.CountableSingular:
					case NLINonterminalTagEnum.MassSinglular:
					case NLINonterminalTagEnum.Particular: return NLINonterminalTagEnum.Singular;

					case NLINonterminalTagEnum.CountablePlural:
					case NLINonterminalTagEnum.NumberOfCountable:
					case NLINonterminalTagEnum.UnitsOfMass: return NLINonterminalTagEnum.Plural;
			}

			// Reached for Singular, Plural, Any, PastParticiple or any other non-fine tag, so
			// passing a coarse tag here is an error.
			throw new ApplicationException("Unknown tag.");
		}


		/// <summary>
		/// The order inside the constructor matters. The fine tag list must be filled and the
		/// inflector created before Generate runs, because every pass loops over
		/// m_fineNounNumberTags and inflects nouns or verbs.
		/// </summary>
		public GrammarGenerator(DomainModel domainModel, GrammarConfig grammarConfig)
		{
			// These six fine tags drive every per-tag loop. Their order decides the order in which
			// N, NP, determiner and aggregator productions are added.
			m_fineNounNumberTags.AddRange(new NLINonterminalTagEnum[] { 
				NLINonterminalTagEnum.CountableSingular,
				NLINonterminalTagEnum.MassSinglular,
				NLINonterminalTagEnum.CountablePlural,
				NLINonterminalTagEnum.UnitsOfMass,
				NLINonterminalTagEnum.NumberOfCountable,
				NLINonterminalTagEnum.Particular
            });
			m_coarseNounNumberTags.AddRange(new NLINonterminalTagEnum[] { NLINonterminalTagEnum.Singular, NLINonterminalTagEnum.Plural });

			m_domainModel = domainModel;
			m_grammarConfig = grammarConfig;
			// The inflector is built once from the configured inflector settings and is used for
			// every noun and verb form produced below.
			m_inflector = new Inflector(grammarConfig.InflectorConfig);
			Generate();
		}


		/// <summary>
		/// The grammar used to recognise input. Unlike the example grammar, it also holds the frame
		/// productions and the surface-form replacements.
		/// </summary>
		public NLIGrammar ParsingGrammar { get { return m_parsingGrammar; } }

		/// <summary>
		/// The grammar used for example phrasings. It holds only productions sent with Example or
		/// Both, plus what Generate expands into it for frame nonterminals.
		/// </summary>
		public NLIGrammar ExampleGrammar { get { return m_exampleGrammar; } }

		public GrammarConfig Config { get { return m_grammarConfig; } }


		#region semi-constants
		/// <summary>
		/// Creates a new terminal from the configured "per" word each time it is read, always in
		/// the Conjunction category. It is used as the leading keyword of a GroupBys phrase.
		/// </summary>
		NLITerminal Per
		{
			get { return CreateNonentityTerminal(m_grammarConfig.Per, "Conjunction"); }
		}


		/// <summary>
		/// Creates a new terminal from the configured limit word each time it is read, in the
		/// Conjunction category. It leads both the Limits and the TimeLimit phrases.
		/// </summary>
		NLITerminal LimitTo
		{
			get { return CreateNonentityTerminal(m_grammarConfig.LimitTo, "Conjunction"); }
		}
		#endregion // semi-constants



		#region Main Generation
		/// <summary>
		/// Replaces both grammars with new, empty ones and refills them. The four content passes
		/// only add productions. Augment and Prune run on each grammar before GenerateFrames, so
		/// frames are built only for nonterminals that the pruned parsing grammar still lists.
		/// </summary>
		void Generate()
		{
			m_parsingGrammar = new NLIGrammar(m_grammarConfig);
			m_exampleGrammar = new NLIGrammar(m_grammarConfig);

			// Words come first: they create the N, V and VP symbols and the noun and verb
			// replacements.
			GenerateFromWords();
			GenerateFromEntities();
			GenerateFromRelations();
			GenerateClosedForms();

			m_parsingGrammar.Augment();
			m_parsingGrammar.Prune();

			m_exampleGrammar.Augment();
			m_exampleGrammar.Prune();

			// Frame productions go into the parsing grammar after its Augment and Prune calls, so
			// these calls never process them.
			GenerateFrames();

			// Each frame terminal found in the parsing grammar names a nonterminal. That
			// nonterminal is expanded in the example grammar, which links the example output to
			// the frames the parser can accept.
			foreach (IGrammarSymbol gs in m_parsingGrammar.GrammarSymbols)
			{
				NLIFrameTerminal pt = gs as NLIFrameTerminal;

				if (pt != null)
				{
					m_exampleGrammar.Expand(pt.NLINonterminal);
				}
			}

		}
		#endregion // Main Generation



		#region Generate from Words
		/// <summary>
		/// First pass. It adds lexical productions for every entity: noun N symbols, verb V symbols
		/// and verb VP frames, plus replacements between inflected surface forms.
		/// </summary>
		void GenerateFromWords()
		{
			foreach (Entity entity in m_domainModel.Entities)
			{
				GenerateFromWord(entity);
			}
		}


		/// <summary>
		/// An entity may have a noun, a verb, both or neither. Each part is handled on its own, and
		/// an entity with neither adds nothing.
		/// </summary>
		void GenerateFromWord(Entity entity)
		{
			if (entity.Noun != null)
			{
				// Runs once per fine tag. CreateNouns returns nothing for tags that do not match
				// the entity's mass or countable kind, so those tags add no N productions.
				foreach (NLINonterminalTagEnum nounNumberFineTag in m_fineNounNumberTags)
				{
					GenerateNs(nounNumberFineTag, entity);
				}

				// Every ordered pair of different fine tags adds replacements in both directions
				// between their surface forms. For example, if a countable noun inflects to
				// "order" and "orders", CountableSingular and CountablePlural add order to orders
				// and orders to order. Pairs whose forms are identical are dropped inside
				// AddReplacement.
				foreach (NLINonterminalTagEnum nounNumberFineTag1 in m_fineNounNumberTags)
				{
					foreach (NLINonterminalTagEnum nounNumberFineTag2 in m_fineNounNumberTags)
					{
						if (!nounNumberFineTag1.Equals(nounNumberFineTag2))
						{
							foreach (WordSemanticsBuilder nouns1 in CreateNouns(nounNumberFineTag1, entity))
							{
								foreach (WordSemanticsBuilder nouns2 in CreateNouns(nounNumberFineTag2, entity))
								{
									// Categories come from the CategoriesAsStrings property
									// through an "as" cast. A missing value or one of another type
									// arrives as null, and CreateEntityTerminals then falls back
									// to its single default category.
									AddReplacement(nouns1.SurfaceForm, nouns2.SurfaceForm, entity.FindProperty(EntityPropertyKeyEnum.CategoriesAsStrings) as IEnumerable<string>);
								}
							}
						}
					}
				}

			}

            // Verbs get V symbols for each inflection, gapped VP frames for each relation they
            // head, and replacements between the base form and the third-person singular form.
            if (entity.Verb != null)
            {
                GenerateVs(entity);
                GenerateVPs(entity);

                string baseVerb = entity.Verb;
                // Inflecting from the base category to the base category gives the form used as
                // the plural present, for example "ship" next to verb3 "ships".
                string verb1 = m_inflector.Inflect(baseVerb, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbBase);
                string verb3 = m_inflector.Inflect(baseVerb, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbThirdPersonSingular);
                string verbP = m_inflector.Inflect(baseVerb, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbPastTense);

                // The two calls record base and third-person forms as replacements of each other
                // in the configured verb category, in both directions.
                AddReplacement(verb1, verb3, new string[] { m_grammarConfig.VerbCategory });
                AddReplacement(verb3, verb1, new string[] { m_grammarConfig.VerbCategory });
            }
		}


		/// <summary>
		/// Records replacements in the parsing grammar only. Every terminal built for the from form
		/// is paired with every terminal built for the to form. With two categories, four
		/// replacements are added, including the pairs that cross categories.
		/// </summary>
		void AddReplacement(string fromSurfaceForm, string toSurfaceForm, IEnumerable<string> categories)
		{
			if (fromSurfaceForm.Equals(toSurfaceForm))
			{
				return; // these trivala replacement are useful for generating grammar,
			}           // but there should be no such replacements in the final grammar

			foreach (NLITerminal from in CreateEntityTerminals(fromSurfaceForm, categories))
			{
				foreach (NLITerminal to in CreateEntityTerminals(toSurfaceForm, categories))
				{
					m_parsingGrammar.AddReplacement(from, to);
				}
			}
		}
		#endregion // Generate from Words



		#region Nbar
		/// <summary>
		/// Adds productions that rewrite N, or NParticular when the tag is Particular, to one
		/// entity terminal. The WordSemanticsBuilder from CreateNouns gives the production its
		/// meaning. There is one production for each pair of noun form and category, and each is
		/// added to both grammars.
		/// </summary>
		void GenerateNs(NLINonterminalTagEnum tag, Entity entity)
		{
			// The Particular tag gets its own NParticular symbol. Only the instance-selecting NP
			// production in GenerateNPs refers to it, so a plain Nbar never produces "a particular
			// ..." phrases.
			NLINonterminal nbar = NLINonterminal.Create(tag == NLINonterminalTagEnum.Particular ? "NParticular" : "N", tag, entity.Name);

			foreach (WordSemanticsBuilder nouns in CreateNouns(tag, entity))
			{
				foreach (NLITerminal entityNoun in CreateEntityTerminals(nouns.SurfaceForm, entity.FindProperty(EntityPropertyKeyEnum.CategoriesAsStrings) as IEnumerable<string>))
				{
					Production n = new Production(nbar, nouns, 0);
					n.AddGrammarSymbol(entityNoun);
					AddProduction(AddToEnum.Both, n);
				}
			}
		}


		/// <summary>
		/// Returns at most one WordSemanticsBuilder. The list is empty when the tag does not fit
		/// the entity's kind. Otherwise the surface form is a fixed prefix plus the inflected noun,
		/// and the base form is the singular. Mass is tested first, so an entity flagged both mass
		/// and countable is treated as mass. For example, a countable "order" with
		/// NumberOfCountable gives the surface "number of " plus the plural and the category
		/// EnglishNounPlural.
		/// </summary>
		IEnumerable<WordSemanticsBuilder> CreateNouns(NLINonterminalTagEnum tag, Entity entity)
		{
			List<WordSemanticsBuilder> nouns = new List<WordSemanticsBuilder>();
			string surfacePrefix;
			SyntacticCategory category;
			// The unit word is used only by the UnitsOfMass prefix. A missing, non-string or empty
			// Units property becomes "units", giving phrases such as "units of water".
			string units = entity.FindProperty(EntityPropertyKeyEnum.Units) as string;

			if (units == null || units.Length == 0)
			{
				units = "units";
			}

			// Mass entities accept only MassSinglular, Particular and UnitsOfMass. The countable
			// tags return the empty list, so no N symbol exists for them.
			if (IsMass(entity))
			{
				switch (tag)
				{
						case NLINonterminalTagEnum.CountableSingular: return nouns;
						case NLINonterminalTagEnum.MassSinglular: surfacePrefix = ""; category = SyntacticCategory.EnglishNounBase; break;
						case NLINonterminalTagEnum.Particular: surfacePrefix = "a particular instance of "; category = SyntacticCategory.EnglishNounBase; break;
						case NLINonterminalTagEnum.CountablePlural: return nouns;
						case NLINonterminalTagEnum.NumberOfCountable: return nouns;
						case NLINonterminalTagEnum.UnitsOfMass: surfacePrefix = units + " of "; category = SyntacticCategory.EnglishNounBase; break;               
						// Any tag outside the six fine tags throws here instead of silently adding
						// nothing.
						default: throw new ApplicationException("Unknown tag.");
				}
			}
			else
			{
				// Countable entities accept CountableSingular, Particular, CountablePlural and
				// NumberOfCountable. MassSinglular and UnitsOfMass return the empty list.
				switch (tag)
				{
						case NLINonterminalTagEnum.CountableSingular: surfacePrefix = ""; category = SyntacticCategory.EnglishNounBase; break;
						case NLINonterminalTagEnum.MassSinglular: return nouns;
						case NLINonterminalTagEnum.Particular: surfacePrefix = "a particular "; category = SyntacticCategory.EnglishNounBase; break;
						case NLINonterminalTagEnum.CountablePlural: surfacePrefix = ""; category = SyntacticCategory.EnglishNounPlural; break;
						case NLINonterminalTagEnum.NumberOfCountable: surfacePrefix = "number of "; category = SyntacticCategory.EnglishNounPlural; break;
						case NLINonterminalTagEnum.UnitsOfMass: return nouns;
						default: throw new ApplicationException("Unknown tag.");
				}
			}

			string baseForm = entity.Noun;
			// sg is always the base-form inflection and becomes the builder's base form.
			string sg = m_inflector.Inflect(baseForm, SyntacticCategory.EnglishNounBase, SyntacticCategory.EnglishNounBase);
			// pl is inflected to the category picked above. For tags that use EnglishNounBase it
			// has the same form as sg, despite its name.
			string pl = m_inflector.Inflect(baseForm, SyntacticCategory.EnglishNounBase, category);

			WordSemanticsBuilder nbarSb = new WordSemanticsBuilder(surfacePrefix + pl, sg, category, entity);
			nouns.Add(nbarSb);

			return nouns;
		}
		#endregion // Nbar



		#region Verb
		/// <summary>
		/// Adds five V variants for each verb. Singular gets third person and past; Plural gets
		/// base and past; PastParticiple is what the passive VPs in GenerateVPs ask for.
		/// </summary>
		void GenerateVs(Entity entity)
		{
			GenerateVs(NLINonterminalTagEnum.Singular, SyntacticCategory.EnglishVerbThirdPersonSingular, entity);
			GenerateVs(NLINonterminalTagEnum.Singular, SyntacticCategory.EnglishVerbPastTense, entity);
			GenerateVs(NLINonterminalTagEnum.Plural, SyntacticCategory.EnglishVerbBase, entity);
			GenerateVs(NLINonterminalTagEnum.Plural, SyntacticCategory.EnglishVerbPastTense, entity);
            GenerateVs(NLINonterminalTagEnum.PastParticiple, SyntacticCategory.EnglishVerbPastParticiple, entity);
		}


		/// <summary>
		/// Adds V productions that rewrite to the inflected verb as an entity terminal in the
		/// configured verb category. The WordSemanticsBuilder keeps the raw verb as its base form.
		/// For categories whose Tense is Past, an extra V_Example production goes to the example
		/// grammar only. Because active-voice VPs in the example grammar use V_Example, the
		/// examples they produce use the past forms.
		/// </summary>
		void GenerateVs(NLINonterminalTagEnum tag, SyntacticCategory targetSyntacticCategory, Entity entity)
		{
			NLINonterminal v = NLINonterminal.Create("V", tag, entity.Name);
			NLINonterminal v_Example = NLINonterminal.Create("V_Example", tag, entity.Name);
			string baseForm = entity.Verb;
			// The base form is the verb exactly as stored on the entity, without passing through
			// the inflector.
			string sg = baseForm;
			string pl = m_inflector.Inflect(baseForm, SyntacticCategory.EnglishVerbBase, targetSyntacticCategory);
			WordSemanticsBuilder vsb = new WordSemanticsBuilder(pl, sg, targetSyntacticCategory, entity);

            foreach (NLITerminal entityVerb in CreateEntityTerminals(pl, new string[] { m_grammarConfig.VerbCategory }))
			{

				Production p = new Production(v, vsb, 0);
				p.AddGrammarSymbol(entityVerb);
				AddProduction(AddToEnum.Both, p);

				// Only this check separates present forms, which the example grammar leaves out of
				// V_Example, from past forms.
				if (TenseEnum.Past == targetSyntacticCategory.Tense)
				{
					p = new Production(v_Example, vsb, 0);
					p.AddGrammarSymbol(entityVerb);
					AddProduction(AddToEnum.Example, p);
				}
			}
		}
		#endregion // Verb



		#region VP
		/// <summary>
		/// For each relation this verb heads, builds VPs that leave out that relation's role, for
		/// both agreement tags, plus OptionalRole wrappers for the role at Singular, Plural and
		/// Any. If two relations share a role, the same symbols are generated again.
		/// </summary>
		void GenerateVPs(Entity entity)
		{
			foreach (Relation relation in entity.AsHeadRealtions)
			{
				SyntacticRoleEnum syntacticRole = relation.SyntacticRole;
				GenerateVPs(NLINonterminalTagEnum.Singular, new SyntacticRoleEnum[] { syntacticRole }, entity);
				GenerateVPs(NLINonterminalTagEnum.Plural, new SyntacticRoleEnum[] { syntacticRole }, entity);
				GenerateOptionalRoles(NLINonterminalTagEnum.Singular, syntacticRole, entity);
				GenerateOptionalRoles(NLINonterminalTagEnum.Plural, syntacticRole, entity);
                GenerateOptionalRoles(NLINonterminalTagEnum.Any, syntacticRole, entity);
			}
		}


		/// <summary>
		/// Builds gapped VP productions, where the left-out roles are later filled by a relative
		/// clause through RelVP. The symbol's sub-name is "No", then the missing role names, then
		/// the voice; missing Object in Active gives "NoObjectActive". The right side follows the
		/// voice's role order from m_syntacticRoleInfos. It holds a Be symbol before the verb in
		/// passive voices, the V head, and a Role or OptionalRole symbol for every other role the
		/// verb has a relation for.
		/// </summary>
		void GenerateVPs(NLINonterminalTagEnum tag, IList<SyntacticRoleEnum> missSyntacticRoles, Entity entity)
		{
			// Role names are joined in list order, so the same roles in another order would make a
			// different symbol name.
			string missSyntacticRolesString = "No";

			foreach (SyntacticRoleEnum role in missSyntacticRoles)
			{
				missSyntacticRolesString += role.ToString();
			}


			// Every role to be left out must be a relation of this verb. If any is not, the method
			// returns without adding anything for any voice.
			foreach (SyntacticRoleEnum missSyntacticRole in missSyntacticRoles)
			{
				Relation missingRelation = entity.FindRelation(missSyntacticRole);

				if (missingRelation == null)
				{
					return; // we cannot generat VP with missing arguments if some of the arguments are missing
				}
			}

			// The active voice needs a missing subject or direct object. The indirect passive
			// (adjectival) voice needs a missing Object. The passive voice is used only when none of those three
			// roles is missing.
			foreach (SentenceVoiceEnum sentenceVoice in m_syntacticRoleInfos.SentenceVoices)
			{
				if (sentenceVoice == SentenceVoiceEnum.Active && !missSyntacticRoles.Contains(SyntacticRoleEnum.Subject) && !missSyntacticRoles.Contains(SyntacticRoleEnum.Object))
				{
					continue;
				}
				if (sentenceVoice == SentenceVoiceEnum.IndirectPassive && !missSyntacticRoles.Contains(SyntacticRoleEnum.Object))
				{
					continue;
				}
				if (sentenceVoice == SentenceVoiceEnum.Passive && (missSyntacticRoles.Contains(SyntacticRoleEnum.Subject) || missSyntacticRoles.Contains(SyntacticRoleEnum.Object)))
				{
					continue;
				}


				// The parsing and example versions differ only in the Be and V symbol names. That
				// is why each grammar gets its own Production here instead of one production sent
				// with Both.
				foreach (AddToEnum addTo in new AddToEnum[] { AddToEnum.Parsing, AddToEnum.Example })
				{
					// j counts the symbols added so far, so head and modifiers record positions on
					// the right side. For example, a Passive VP with Be gives Be at 0, the V head
					// at 1, and the first role at 2.
					int j = 0;
					int head = 0;
					List<int> modifiers = new List<int>();

					Production p = new Production(NLINonterminal.Create("VP", missSyntacticRolesString + sentenceVoice.ToString(), tag, null, entity.Name), 0);
				
					foreach (SyntacticRoleEnum role in m_syntacticRoleInfos.SyntacticRoleOrder(sentenceVoice))
					{
						if (role == SyntacticRoleEnum.Verb)
						{
							if (sentenceVoice == SentenceVoiceEnum.Passive || sentenceVoice == SentenceVoiceEnum.IndirectPassive)
							{
								// Leaving out VerbPastParticiple suppresses the Be auxiliary, so
								// the past participle alone heads the VP.
								if (!missSyntacticRoles.Contains(SyntacticRoleEnum.VerbPastParticiple))
								{
									p.AddGrammarSymbol(NLINonterminal.Create(addTo == AddToEnum.Example ? "Be_Example" : "Be", tag, null));

									j++;
								}
							}

							// Passive voices always ask for the PastParticiple V, whatever the
							// VP's tag, while Active uses the VP's own Singular or Plural tag. The
							// example grammar switches to V_Example only in Active voice.
							p.AddGrammarSymbol(NLINonterminal.Create(addTo == AddToEnum.Example && sentenceVoice == SentenceVoiceEnum.Active ? "V_Example" : "V", sentenceVoice == SentenceVoiceEnum.Passive || sentenceVoice == SentenceVoiceEnum.IndirectPassive ? NLINonterminalTagEnum.PastParticiple : tag, entity.Name));
							head = j++;
						}
						else if (entity.FindRelation(role) != null && !missSyntacticRoles.Contains(role))
						{
							SyntacticRoleInfo info = m_syntacticRoleInfos.SyntacticRoleInfo(sentenceVoice, role);

							// Roles that agree with the verb carry the VP's tag, and the rest use
							// Any so that any NP number fits. Optional roles go through
							// OptionalRole, which GenerateOptionalRoles lets expand to nothing.
							p.AddGrammarSymbol(NLINonterminal.Create(info.IsOptional ? "OptionalRole" : "Role", role.ToString() + sentenceVoice.ToString(), info.AgreesWithVerb ? tag : NLINonterminalTagEnum.Any, null, entity.Name));
							modifiers.Add(j++);
						}
					}

					// The head position and every role position are handed to the head-modifier
					// builder. Its result is then combined with a default counting quantifier
					// through CompositionSemanticsBuilder.
					HeadModifierSemanticsBuilder hmr = new HeadModifierSemanticsBuilder(head, head, modifiers, null);

					DefaultQuantSemanticsBuilder qsb = new DefaultQuantSemanticsBuilder(new WeakCountingQuantifier(0.0, double.MaxValue, 10, true, true));

					CompositionSemanticsBuilder csb = new CompositionSemanticsBuilder(new ISemanticsBuilder[] { hmr, qsb });

					p.SemanticsBuilder = csb;
					// HeadIndex must match the position recorded in head. Otherwise the
					// production's head would point to the wrong symbol.
					p.HeadIndex = head;

					AddProduction(addTo, p);



					// The Any-tagged VP rewrites to the tagged VP with pass-through semantics.
					// GenerateVerbRelations asks for this Any form when a role does not agree with
					// the verb. Since this method runs for both Singular and Plural, the Any VP
					// gets both as alternatives.
					Production p_detacher = new Production(NLINonterminal.Create("VP", missSyntacticRolesString + sentenceVoice.ToString(), NLINonterminalTagEnum.Any, null, entity.Name), new PassThroughSemanticsBuilder(), 0);
					p_detacher.AddGrammarSymbol(NLINonterminal.Create("VP", missSyntacticRolesString + sentenceVoice.ToString(), tag, null, entity.Name));
					AddProduction(addTo, p_detacher);
				}
			}
		}
		

		/// <summary>
		/// For each voice that defines the role, OptionalRole either rewrites to the matching Role
		/// or to nothing. The parsing grammar gets both choices. The example grammar gets only the
		/// Role choice for required roles and only the empty choice for optional ones, so examples
		/// always state required roles and leave optional ones out. GroupBy is skipped entirely.
		/// </summary>
		void GenerateOptionalRoles(NLINonterminalTagEnum tag, SyntacticRoleEnum syntacticRole, Entity verbEntity)
		{
			if (syntacticRole == SyntacticRoleEnum.GroupBy)
			{
				return;
			}

			string entityName = verbEntity.Name;

			foreach (SentenceVoiceEnum sentenceVoice in m_syntacticRoleInfos.SentenceVoices)
			{
				SyntacticRoleInfo syntacticRoleInfo = m_syntacticRoleInfos.SyntacticRoleInfo(sentenceVoice, syntacticRole);

				// Voices that have no info for this role add no OptionalRole productions.
				if (syntacticRoleInfo == null)
				{
					continue;
				}

				bool mustStay = !syntacticRoleInfo.IsOptional;

				ISemanticsBuilder s1 = new PassThroughSemanticsBuilder(0);

				Production p1 = new Production(NLINonterminal.Create("OptionalRole", syntacticRole.ToString() + sentenceVoice.ToString(), tag, null, entityName), s1, 0);
				p1.AddGrammarSymbol(NLINonterminal.Create("Role", syntacticRole.ToString() + sentenceVoice.ToString(), tag, null, entityName));
				AddProduction(mustStay ? AddToEnum.Both : AddToEnum.Parsing, p1);


				ISemanticsBuilder s2 = new EmptySemanticsBuilder();

				Production p2 = new Production(NLINonterminal.Create("OptionalRole", syntacticRole.ToString() + sentenceVoice.ToString(), tag, null, entityName), s2, 0);
				// p2 has no right-hand symbols, so OptionalRole can match empty input, and
				// EmptySemanticsBuilder gives it empty semantics.
				AddProduction(!mustStay ? AddToEnum.Both : AddToEnum.Parsing, p2);
			}
		}
		#endregion // VP



		#region NP
		/// <summary>
		/// Second pass. It adds question-level and NP-level productions for each entity that has a
		/// noun.
		/// </summary>
		void GenerateFromEntities()
		{
			foreach (Entity entity in m_domainModel.Entities)
			{
				if (entity.Noun != null)
				{
					GenerateNPs(entity);
				}
			}
		}


		/// <summary>
		/// Runs once per fine tag, so tag-independent productions inside are added six times for
		/// each entity.
		/// </summary>
		void GenerateNPs(Entity entity)
		{
			foreach (NLINonterminalTagEnum nounNumberFineTag in m_fineNounNumberTags)
			{
				GenerateNPs(nounNumberFineTag, entity);
			}
		}


		/// <summary>
		/// For one entity and one fine tag, builds several groups of productions. These are the
		/// start chain (Start to Top to Show and Additions), the group-by and limit phrases, TopNP
		/// and TopNbar for the shown object, and NP with each allowed determiner. It also adds the
		/// Nbar variants with and without relative clauses and the RelC productions that lead to
		/// RelVP. The start chain, Additions, GroupBys, Limits, TimeLimit and the coordinations do
		/// not depend on the entity or tag, so they are added again on every call.
		/// </summary>
		void GenerateNPs(NLINonterminalTagEnum ftag, Entity entity)
		{
            NLINonterminalTagEnum ctag = CoarseNumberTag(ftag);
			PassThroughSemanticsBuilder forwardPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder();

			// Passes through the symbol at index 1. It is used where index 0 is a leading keyword
			// such as the per or limit word.
			PassThroughSemanticsBuilder pickSecondPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder(1);

			// Used for two-symbol NP productions, determiner first and Nbar second. It adds a
			// Determiner syntactic-role fact between head and modifier.
			HeadModifierSemanticsBuilder determinerSemanticsBuilder = new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.Determiner, Referent.Head, Referent.Modifier) });
			HeadModifierSemanticsBuilder topAggregatorSemanticsBuilder = new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.Aggregator, Referent.Head, Referent.Modifier) });
			DefaultQuantSemanticsBuilder particularSemanticsBuilder = new DefaultQuantSemanticsBuilder(new WeakCountingQuantifier(0, double.MaxValue, true, true));
			DefaultAggNBarSemanticsBuilder aggregatingSemanticsBuilder = new DefaultAggNBarSemanticsBuilder(new DefaultAggregator());
			TopSemanticsBuilder topSemanticsBuilder = new TopSemanticsBuilder();
			// Treats both right-hand symbols, at indices 0 and 1, as modifiers with no known head.
			// It combines two-part phrases such as Top or Additions.
			HeadModifierSemanticsBuilder methodSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, new int[] { 0, 1 }, null, false);
			EmptySemanticsBuilder emptySemanticsBuilder = new EmptySemanticsBuilder();

            NLINonterminal showCoord = NLINonterminal.Create("ShowCoord", NLINonterminalTagEnum.Any, "");
			NLINonterminal show = NLINonterminal.Create("Show", NLINonterminalTagEnum.Any, "");
			NLINonterminal additions = NLINonterminal.Create("Additions", NLINonterminalTagEnum.Any, "");
			NLINonterminal groupBy = NLINonterminal.Create("GroupBys", NLINonterminalTagEnum.Any, "");
			NLINonterminal groupByC = NLINonterminal.Create("GroupByC", NLINonterminalTagEnum.Any, "");

			NLINonterminal groupByCCoord = NLINonterminal.Create("GroupByCCoord", NLINonterminalTagEnum.Any, "");

			NLINonterminal limits = NLINonterminal.Create("Limits", NLINonterminalTagEnum.Any, "");
			NLINonterminal timeLimit = NLINonterminal.Create("TimeLimit", NLINonterminalTagEnum.Any, "");
			NLINonterminal timeConstraintCCoord = NLINonterminal.Create("TimeConstraintCCoord", NLINonterminalTagEnum.Any, "");

			NLINonterminal constraintCCoord = NLINonterminal.Create("ConstraintCCoord", NLINonterminalTagEnum.Any, "");

			// NP carries the coarse tag, so its determiners and relations agree only as Singular
			// or Plural. The Nbar family keeps the fine tag to select the matching N productions.
			NLINonterminal NP = NLINonterminal.Create("NP", ctag, entity.Name);
			NLINonterminal TopNP = NLINonterminal.Create("TopNP", NLINonterminalTagEnum.Any, entity.Name);
			NLINonterminal TopNbar = NLINonterminal.Create("TopNbar", ftag, entity.Name);
			// This Any-tagged NP rewrites to the tagged NP. It is the NP that Role productions
			// built with the Any tag in GenerateVerbRelations ask for.
			NLINonterminal NP2 = NLINonterminal.Create("NP", NLINonterminalTagEnum.Any, entity.Name);
			NLINonterminal Nbar = NLINonterminal.Create("Nbar", ftag, entity.Name);

			NLINonterminal NbarWithRelC = NLINonterminal.Create("NbarWithRelC", ftag, entity.Name);
			NLINonterminal NbarWithNoRelC = NLINonterminal.Create("NbarWithNoRelC", ftag, entity.Name);
			NLINonterminal N = NLINonterminal.Create("N", ftag, entity.Name);
			NLINonterminal NParticular = NLINonterminal.Create("NParticular", ftag, entity.Name);
			NLINonterminal relCCoord = NLINonterminal.Create("RelCCoord", ctag, entity.Name);
			NLINonterminal relCCoordProper = NLINonterminal.Create("RelCCoordProper", ctag, entity.Name);
			NLINonterminal relC = NLINonterminal.Create("RelC", ctag, entity.Name);
			NLINonterminal top = NLINonterminal.Create("Top", NLINonterminalTagEnum.Any, "");

			// The grammar's start symbol rewrites to Top. The top-level meaning is built by
			// TopSemanticsBuilder, wrapped in a DebugSemanticsBuilder.
			Production p = new Production(Grammar.StartSymbol, new DebugSemanticsBuilder(topSemanticsBuilder), 0);
			p.AddGrammarSymbol(top);
			AddProduction(AddToEnum.Both, p);

            p = new Production(top, methodSemanticsBuilder, 0);

            // Symmetric configs start with a coordinated list of Show items; other configs use a
            // single Show.
            if (Config.IsSymmetrics)
			{
                p.AddGrammarSymbol(showCoord);
			}
			else
			{
                p.AddGrammarSymbol(show);
			}

			p.AddGrammarSymbol(additions);
			AddProduction(AddToEnum.Both, p);

            GenerateDoubleCoordination("Show", NLINonterminalTagEnum.Any, "");

			// Show can name this entity's TopNP when the entity is a measure. It can also do so in
			// non-symmetric configs when the entity is neither a time-period placeholder nor a
			// specific time period. In a symmetric config that leaves only measures.
			if (entity.IsMeasure || (!Config.IsSymmetrics && !entity.IsTimePeriodPlaceholder && !entity.IsSpecificTimePeriod))
			{
				HeadModifierSemanticsBuilder modifierShowerSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.FocusedObject, Referent.Head, Referent.Modifier) });
				if (Config.IsSymmetrics)
				{
					// In symmetric configs, the TopNP choice goes to both grammars, so examples
					// name the shown object.
					p = new Production(show, new DebugSemanticsBuilder(modifierShowerSemanticsBuilder), 0);
					p.AddGrammarSymbol(TopNP);
					AddProduction(AddToEnum.Both, p);
				}
				else
				{
					// In non-symmetric configs, examples use the configured choose-show prompt
					// word, and the TopNP choice is added to the parsing grammar only.
					p = new Production(show, emptySemanticsBuilder, 0);
					p.AddGrammarSymbol(CreateNonentityTerminal(Config.ChooseShow, m_grammarConfig.Category("Show")));
					AddProduction(AddToEnum.Both, p);

					p = new Production(show, new DebugSemanticsBuilder(modifierShowerSemanticsBuilder), 0);
					p.AddGrammarSymbol(TopNP);
					AddProduction(AddToEnum.Parsing, p);
				}
			}

            // Symmetric Additions must be group-bys followed by a time limit, combined as two
            // modifiers. Otherwise Additions is just the group-bys, passed through unchanged.
            if (m_grammarConfig.IsSymmetrics)
            {
                p = new Production(additions, methodSemanticsBuilder, 0);
                p.AddGrammarSymbol(groupBy);
                p.AddGrammarSymbol(timeLimit);
                AddProduction(AddToEnum.Both, p);
            }
            else
            {
                p = new Production(additions, forwardPassThroughSemanticsBuilder, 0);
                p.AddGrammarSymbol(groupBy);
                AddProduction(AddToEnum.Both, p);
            }


            // GroupBys is the per keyword followed by coordinated group-by clauses. The last
            // constructor argument is 1 here, as it is in every production in this class whose
            // keyword terminal comes first.
            p = new Production(groupBy, pickSecondPassThroughSemanticsBuilder, 1);
			p.AddGrammarSymbol(Per);
			p.AddGrammarSymbol(groupByCCoord);
			AddProduction(AddToEnum.Both, p);
            
			if (m_grammarConfig.IsSymmetrics)
			{
				GenerateDoubleCoordination("GroupByC", NLINonterminalTagEnum.Any, "");
			}
			else
			{
				// Non-symmetric group-bys use single coordination. The choose hint goes to both
				// grammars, the proper list goes to examples too, and repeated "and" items are
				// allowed.
				GenerateSingleCoordination(true, AddToEnum.Both, true, true, "GroupByC", NLINonterminalTagEnum.Any, "");
			}


            // Limits is the limit keyword followed by coordinated constraint clauses, which are
            // built as a double coordination.
            p = new Production(limits, pickSecondPassThroughSemanticsBuilder, 1);
			p.AddGrammarSymbol(LimitTo);
			p.AddGrammarSymbol(constraintCCoord);
			AddProduction(AddToEnum.Both, p);

            GenerateDoubleCoordination("ConstraintC", NLINonterminalTagEnum.Any, "");


            p = new Production(timeLimit, pickSecondPassThroughSemanticsBuilder, 1);
			p.AddGrammarSymbol(LimitTo);
			p.AddGrammarSymbol(timeConstraintCCoord);
			AddProduction(AddToEnum.Both, p);

			// Time constraints use single coordination with the choose hint in the example grammar
			// only. The proper list is parsing-only, and only one constraint is allowed.
			GenerateSingleCoordination(true, AddToEnum.Example, false, false, "TimeConstraintC", NLINonterminalTagEnum.Any, "");


			// A known-quantity entity shown in its natural aggregate form becomes TopNP through
			// the aggregating builder. That form is plural for countable entities and singular for
			// mass entities.
			if (HasKnownQuantity(entity))
			{
				if (ftag == NLINonterminalTagEnum.CountablePlural && IsCountable(entity) || ftag == NLINonterminalTagEnum.MassSinglular && IsMass(entity))
				{
					ISemanticsBuilder topSb = aggregatingSemanticsBuilder;
					p = new Production(TopNP, topSb, 0);
					p.AddGrammarSymbol(TopNbar);
					AddProduction(AddToEnum.Both, p);
				}
			}

			// Summable quantities may also be shown with a total aggregator word in front, in the
			// parsing grammar only.
			if (HasKnownQuantity(entity) && IsSummable(entity))
			{
				p = new Production(TopNP, topAggregatorSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("TopAggSummable", ftag, null));
				p.AddGrammarSymbol(TopNbar);
				AddProduction(AddToEnum.Parsing, p);
			}

			// Entities that do not require a relative clause show a bare Nbar: NbarWithNoRelC in
			// symmetric configs and Nbar, which may still carry relative clauses, otherwise.
			if (!RequiresRelC(entity))
			{
				p = new Production(TopNbar, forwardPassThroughSemanticsBuilder, 0);
				if (Config.IsSymmetrics)
				{
					p.AddGrammarSymbol(NbarWithNoRelC);
				}
				else
				{
					p.AddGrammarSymbol(Nbar);
				}
				AddProduction(AddToEnum.Both, p);
			}

			HeadModifierSemanticsBuilder relCSemanticsBuilder = new HeadModifierSemanticsBuilder(0, 0, new int[] { 1 }, null, false);

			// Entities that require a relative clause must be shown as N followed by exactly one
			// RelC. The semantics keep index 0 as head and index 1 as modifier.
			if (RequiresRelC(entity))
			{
				p = new Production(TopNbar, relCSemanticsBuilder, 0);
				p.AddGrammarSymbol(N);
				p.AddGrammarSymbol(relC);
				AddProduction(AddToEnum.Both, p);
			}

			p = new Production(NP2, forwardPassThroughSemanticsBuilder, 0);
			p.AddGrammarSymbol(NP);
			AddProduction(AddToEnum.Both, p);

			// For countable entities, examples use the bracketed at-least-one determiner. The
			// parser instead accepts DetCountable, which GenerateDets lets expand to either
			// at-least-one form.
			if (IsCountable(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetCountableAtLeastOneBrackets", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Example, p);
			}

			if (IsCountable(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetCountable", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Parsing, p);
			}

			if (IsMass(entity) && ftag == NLINonterminalTagEnum.MassSinglular)
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetMassSomeBrackets", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Example, p);
			}

			// The remaining determiner kinds are parsing-only and depend on the entity's quantity
			// flags. Each uses the same determiner-plus-NbarWithNoRelC shape.
			if (HasKnownQuantity(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetQuantityKnown", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Parsing, p);
			}

			if (HasKnownQuantity(entity) && IsSummable(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetSummable", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Parsing, p);
			}

			if (HasKnownQuantity(entity) && IsAverageable(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetAverageable", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Parsing, p);
			}

			if (HasKnownQuantity(entity) && IsMinMaxable(entity))
			{
				p = new Production(NP, determinerSemanticsBuilder, 0);
				p.AddGrammarSymbol(NLINonterminal.Create("DetMinMaxable", ftag, null));
				p.AddGrammarSymbol(NbarWithNoRelC);
				AddProduction(AddToEnum.Parsing, p);
			}

			// "a particular X" becomes an NP only for instance-selectable entities at the
			// Particular tag. It is given its own default quantifier instead of the determiner
			// builder.
			if (IsInstanceSelectable(entity) && ftag == NLINonterminalTagEnum.Particular)
			{
				p = new Production(NP, particularSemanticsBuilder, 0);
				p.AddGrammarSymbol(NParticular);
				AddProduction(AddToEnum.Parsing, p);
			}

			// Nbar and NbarWithNoRelC both reduce to N alone. Nbar may also take coordinated
			// relative clauses in the parsing grammar. NbarWithRelC reaches examples only when the
			// entity requires a relative clause.
			p = new Production(Nbar, forwardPassThroughSemanticsBuilder, 0);
			p.AddGrammarSymbol(N);
			AddProduction(AddToEnum.Both, p);

			p = new Production(NbarWithNoRelC, forwardPassThroughSemanticsBuilder, 0);
			p.AddGrammarSymbol(N);
			AddProduction(AddToEnum.Both, p);

			p = new Production(Nbar, relCSemanticsBuilder, 0);
			p.AddGrammarSymbol(N);
			p.AddGrammarSymbol(relCCoord);
			AddProduction(AddToEnum.Parsing, p);

			p = new Production(NbarWithRelC, relCSemanticsBuilder, 0);
			p.AddGrammarSymbol(N);
			p.AddGrammarSymbol(relCCoord);
			AddProduction(RequiresRelC(entity) ? AddToEnum.Both : AddToEnum.Parsing, p);

            // Relative-clause coordination follows the config: double coordination for symmetric
            // configs, otherwise single coordination that allows repeats without a choose hint.
            if (Config.IsSymmetrics)
			{
				GenerateDoubleCoordination("RelC", ctag, entity.Name);
			}
			else
			{
				GenerateSingleCoordination(false, AddToEnum.Both, false, true, "RelC", ctag, entity.Name);
			}


			// Both builders mark the modifier as a relative clause. The first reads index 0, for a
			// RelC without a conjunction; the second reads index 1, because a conjunction word
			// comes first.
			HeadModifierSemanticsBuilder setRelBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.RelativeClause, true, Referent.Modifier, null) });
			HeadModifierSemanticsBuilder setRelBuilder2 = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 1, new Fact[] { new Fact(CategoryEnum.RelativeClause, true, Referent.Modifier, null) });

			// Every role except Verb, in every voice, gets a RelC that rewrites to the matching
			// RelVP, with the configured relative-clause conjunction in front when there is one.
			// The info is read without a null test, so every voice and role pair here must have
			// one.
			foreach (SentenceVoiceEnum sentenceVoice in m_syntacticRoleInfos.SentenceVoices)
			{
				foreach (SyntacticRoleEnum syntacticRole in m_syntacticRoleInfos.SyntacticRoles)
				{
					if (syntacticRole == SyntacticRoleEnum.Verb)
					{
						continue;
					}

					SyntacticRoleInfo syntacticRoleInfo = m_syntacticRoleInfos.SyntacticRoleInfo(sentenceVoice, syntacticRole);

					if (syntacticRoleInfo.RelClauseConjunction == null)
					{
						Production p1 = new Production(relC, setRelBuilder, 0);
						p1.AddGrammarSymbol(NLINonterminal.Create("RelVP", syntacticRole.ToString() + sentenceVoice.ToString(), ctag, null, entity.Name));
						AddProduction(AddToEnum.Both, p1);
					}
					else
					{
						Production p1 = new Production(relC, setRelBuilder2, 1);
						p1.AddGrammarSymbol(CreateNonentityTerminal(syntacticRoleInfo.RelClauseConjunction, "Conjunction"));
						p1.AddGrammarSymbol(NLINonterminal.Create("RelVP", syntacticRole.ToString() + sentenceVoice.ToString(), ctag, null, entity.Name));
						AddProduction(AddToEnum.Both, p1);
					}
				}
			}
		}


		/// <summary>
		/// Builds a list of T items for a base name T. TCoord becomes ChooseT, or TCoordProper.
		/// TCoordProper becomes TWithConjunction followed by ChooseT, or, in parsing only,
		/// TWithConjunction followed by TCoordProper again. TWithConjunction becomes T followed by
		/// AndT. So for Show, the parser accepts "Show AndShow Show AndShow ChooseShow", while the
		/// example grammar stops after one item. Symmetric configs keep TCoord to TCoordProper out
		/// of examples, leaving ChooseT alone.
		/// </summary>
		void GenerateDoubleCoordination(string typeName, NLINonterminalTagEnum tag, string entityName)
		{
			PassThroughSemanticsBuilder forwardPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder();
			HeadModifierSemanticsBuilder methodSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, new int[] { 0, 1 }, null, false);
			EmptySemanticsBuilder emptySemanticsBuilder = new EmptySemanticsBuilder();

			NLINonterminal typeC = NLINonterminal.Create(typeName + "Coord", tag, entityName);
			NLINonterminal typeCoordProper = NLINonterminal.Create(typeName + "CoordProper", tag, entityName);
			NLINonterminal typeCWithConjunction = NLINonterminal.Create(typeName + "WithConjunction", tag, entityName);
			NLINonterminal type = NLINonterminal.Create(typeName, tag, entityName);
			NLINonterminal andType = NLINonterminal.Create("And" + typeName, tag, entityName);
			NLINonterminal chooseType = NLINonterminal.Create("Choose" + typeName, tag, entityName);

			Production p;

			p = new Production(typeC, forwardPassThroughSemanticsBuilder, 0);
			p.AddGrammarSymbol(chooseType);
			AddProduction(AddToEnum.Both, p);
			
            p = new Production(typeC, forwardPassThroughSemanticsBuilder, 0);
            p.AddGrammarSymbol(typeCoordProper);
			if (Config.IsSymmetrics)
			{
				AddProduction(AddToEnum.Parsing, p);
			}
			else
			{
				AddProduction(AddToEnum.Both, p);
			}

            p = new Production(typeCoordProper, forwardPassThroughSemanticsBuilder, 0);
            p.AddGrammarSymbol(typeCWithConjunction);
			p.AddGrammarSymbol(chooseType);
			AddProduction(AddToEnum.Both, p);


            p = new Production(typeCoordProper, methodSemanticsBuilder, 0);
            p.AddGrammarSymbol(typeCWithConjunction);
			p.AddGrammarSymbol(typeCoordProper);
			AddProduction(AddToEnum.Parsing, p);

            p = new Production(typeCWithConjunction, forwardPassThroughSemanticsBuilder, 0);
            p.AddGrammarSymbol(type);
			p.AddGrammarSymbol(andType);
			AddProduction(AddToEnum.Both, p);

			p = new Production(andType, emptySemanticsBuilder, 0);
			// The "and" and "choose" words and their category come from the config for this type
			// name.
			p.AddGrammarSymbol(CreateNonentityTerminal(m_grammarConfig.And(typeName), m_grammarConfig.Category(typeName)));
			AddProduction(AddToEnum.Both, p);

			p = new Production(chooseType, emptySemanticsBuilder, 0);
			p.AddGrammarSymbol(CreateNonentityTerminal(m_grammarConfig.Choose(typeName), m_grammarConfig.Category(typeName)));
			AddProduction(AddToEnum.Both, p);
		}


		/// <summary>
		/// Builds a list of T items for a base name T, joined by "and" words. TCoord becomes an
		/// optional ChooseT hint, sent to addHintTo, or TCoordProper, sent to both grammars only
		/// when generateAllExamples is set. TCoordProper becomes T, or, when allowMultiple is set
		/// and in parsing only, TCoordProper followed by AndT and T. So "T and T and T" parses from
		/// left to right.
		/// </summary>
		void GenerateSingleCoordination(bool addHint, AddToEnum addHintTo, bool generateAllExamples, bool allowMultiple, string typeName, NLINonterminalTagEnum tag, string entityName)
		{
			PassThroughSemanticsBuilder forwardPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder();
			PassThroughSemanticsBuilder secondPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder(1);
			HeadModifierSemanticsBuilder methodSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, new int[] { 0, 1 }, null, false);
			EmptySemanticsBuilder emptySemanticsBuilder = new EmptySemanticsBuilder();

			NLINonterminal typeC = NLINonterminal.Create(typeName + "Coord", tag, entityName);
			NLINonterminal typeCoordProper = NLINonterminal.Create(typeName + "CoordProper", tag, entityName);
			NLINonterminal typeCWithConjunction = NLINonterminal.Create(typeName + "WithConjunction", tag, entityName);
			NLINonterminal type = NLINonterminal.Create(typeName, tag, entityName);
			NLINonterminal andType = NLINonterminal.Create("And" + typeName, tag, entityName);
			NLINonterminal chooseType = NLINonterminal.Create("Choose" + typeName, tag, entityName);

			Production p;


            // When addHint is false this production has no symbols, so TCoord can match empty
            // input with empty semantics.
            p = new Production(typeC, emptySemanticsBuilder, 0);
            if (addHint)
            {
                p.AddGrammarSymbol(chooseType);
            }
            AddProduction(addHintTo, p);



            p = new Production(typeC, forwardPassThroughSemanticsBuilder, 0);
            p.AddGrammarSymbol(typeCoordProper);
			AddProduction(generateAllExamples ? AddToEnum.Both : AddToEnum.Parsing, p);

            p = new Production(typeCoordProper, forwardPassThroughSemanticsBuilder, 0);
            p.AddGrammarSymbol(type);
			AddProduction(AddToEnum.Both, p);

			if (allowMultiple){
                p = new Production(typeCoordProper, methodSemanticsBuilder, 0);
                p.AddGrammarSymbol(typeCoordProper);
				p.AddGrammarSymbol(typeCWithConjunction);
				AddProduction(AddToEnum.Parsing, p);
			}

            // The and-word comes first, so only the item at index 1 is passed through.
            p = new Production(typeCWithConjunction, secondPassThroughSemanticsBuilder, 1);
            p.AddGrammarSymbol(andType);
			p.AddGrammarSymbol(type);
			AddProduction(AddToEnum.Both, p);

			p = new Production(andType, emptySemanticsBuilder, 0);
			p.AddGrammarSymbol(CreateNonentityTerminal(m_grammarConfig.And(typeName), ""));
			AddProduction(AddToEnum.Both, p);

			p = new Production(chooseType, emptySemanticsBuilder, 0);
			p.AddGrammarSymbol(CreateNonentityTerminal(m_grammarConfig.Choose(typeName), ""));
			AddProduction(AddToEnum.Both, p);
		}
		#endregion // NP



		#region Groups bys
		/// <summary>
		/// Runs only for relations flagged as group-by. A modifier that is not a time period gets a
		/// GroupByC production: a singular countable N followed by a singular RelCCoord, with a
		/// grouping quantifier. Every flagged relation gets a ConstraintC production using the
		/// plural forms and a limiting quantifier. A time-period modifier gets a TimeConstraintC
		/// production made of a singular N. These N symbols use countable tags, so only countable
		/// modifier entities have N productions to match them.
		/// </summary>
		void GenerateGroupBy(SyntacticRoleEnum syntacticRole, Relation relation, Entity headEntity, Entity modifierEntity)
		{
			if (!IsGroupByRelation(relation))
			{
				return;
			}

			NLINonterminalTagEnum singularNbar = NLINonterminalTagEnum.Singular;
			NLINonterminalTagEnum pluralNbar = NLINonterminalTagEnum.Plural;
			NLINonterminalTagEnum fineSingularNbar = NLINonterminalTagEnum.CountableSingular;
			NLINonterminalTagEnum finePluralNbar = NLINonterminalTagEnum.CountablePlural;

			NLINonterminal groupByC = NLINonterminal.Create("GroupByC", NLINonterminalTagEnum.Any, "");
			NLINonterminal contraintC = NLINonterminal.Create("ConstraintC", NLINonterminalTagEnum.Any, "");
			NLINonterminal timeConstraintC = NLINonterminal.Create("TimeConstraintC", NLINonterminalTagEnum.Any, "");


			NLINonterminal modifierSingularNbar = NLINonterminal.Create("N", fineSingularNbar, modifierEntity.Name);
			NLINonterminal modifierPluralNbar = NLINonterminal.Create("N", finePluralNbar, modifierEntity.Name);

			NLINonterminal pluralRelC = NLINonterminal.Create("RelCCoord", pluralNbar, modifierEntity.Name);
			NLINonterminal singularRelC = NLINonterminal.Create("RelCCoord", singularNbar, modifierEntity.Name);



			Production groupByPluralProduction;

			Production constraintPluralProduction;

			if (!modifierEntity.IsTimePeriodPlaceholder && !modifierEntity.IsSpecificTimePeriod)
			{
				#region set Pluaral plus Restricted
				HeadModifierSemanticsBuilder defaultTrimmer = new HeadModifierSemanticsBuilder(0, 0, new int[] { 1 }, null, false);
				DefaultQuantSemanticsBuilder groupBySemanticsBuilder = new DefaultQuantSemanticsBuilder(new GroupingQuantifier(1000));
				HeadModifierSemanticsBuilder numberSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.GroupBy, Referent.Head, Referent.Modifier) });

				// The builders are applied in this order: trim to head and modifier, apply the
				// grouping quantifier, then add the GroupBy role fact.
				CompositionSemanticsBuilder groupBySemanticsBuilderComposite = new CompositionSemanticsBuilder(new ISemanticsBuilder[] { defaultTrimmer, groupBySemanticsBuilder, numberSemanticsBuilder });

				groupByPluralProduction = new Production(groupByC, groupBySemanticsBuilderComposite, 0);
				groupByPluralProduction.AddGrammarSymbol(modifierSingularNbar);
				groupByPluralProduction.AddGrammarSymbol(singularRelC);
                AddProduction(AddToEnum.Both, groupByPluralProduction);
				#endregion // set Pluaral plus Restricted
			}

            #region set constraint Pluaral plus Restricted
            {
				HeadModifierSemanticsBuilder defaultTrimmer = new HeadModifierSemanticsBuilder(0, 0, new int[] { 1 }, null, false);
				DefaultQuantSemanticsBuilder constraintSemanticsBuilder = new DefaultQuantSemanticsBuilder(new LimitingQuantifier(5));
                HeadModifierSemanticsBuilder numberSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.LimitTo, Referent.Head, Referent.Modifier) });

                // Same shape as the group-by composite, but with a limiting quantifier and a
                // LimitTo role fact.
                CompositionSemanticsBuilder constraintSemanticsBuilderComposite = new CompositionSemanticsBuilder(new ISemanticsBuilder[] { defaultTrimmer, constraintSemanticsBuilder, numberSemanticsBuilder });

                constraintPluralProduction = new Production(contraintC, constraintSemanticsBuilderComposite, 0);
                constraintPluralProduction.AddGrammarSymbol(modifierPluralNbar);
                constraintPluralProduction.AddGrammarSymbol(pluralRelC);
                AddProduction(AddToEnum.Both, constraintPluralProduction);
            }
            #endregion // set constraint Pluaral plus Restricted

            if (modifierEntity.IsTimePeriodPlaceholder || modifierEntity.IsSpecificTimePeriod)
			{
				#region set Pluaral plus Restricted
				PassThroughSemanticsBuilder defaultTrimmer = new PassThroughSemanticsBuilder(0);
				DefaultQuantSemanticsBuilder groupBySemanticsBuilder = new DefaultQuantSemanticsBuilder(new LimitingQuantifier(5));
				HeadModifierSemanticsBuilder numberSemanticsBuilder = new HeadModifierSemanticsBuilder(HeadModifierSemanticsBuilder.UnknownIndex, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.GroupBy, Referent.Head, Referent.Modifier) });

				// A time constraint has only the N symbol, so a pass-through of index 0 takes the
				// place of the head-modifier trimmer.
				CompositionSemanticsBuilder groupBySemanticsBuilderComposite = new CompositionSemanticsBuilder(new ISemanticsBuilder[] { defaultTrimmer, groupBySemanticsBuilder, numberSemanticsBuilder });

				groupByPluralProduction = new Production(timeConstraintC, groupBySemanticsBuilderComposite, 0);
				groupByPluralProduction.AddGrammarSymbol(modifierSingularNbar);
				AddProduction(AddToEnum.Both, groupByPluralProduction);
				#endregion // set Pluaral plus Restricted
			}
		}


		/// <summary>
		/// Returns true only when the relation's IsGroupByRelation property compares equal to true
		/// through SafeEquals.
		/// </summary>
		bool IsGroupByRelation(Relation relation)
		{
			object result = relation.FindProperty(RelationPropertyKeyEnum.IsGroupByRelation);
			return result.SafeEquals(true);
		}
		#endregion // Group bys



		#region Relations and their Groups bys
		/// <summary>
		/// Third pass. For every relation headed by any entity, builds role and relative-clause
		/// productions, then group-by productions.
		/// </summary>
		void GenerateFromRelations()
		{
            SyntacticRoleEnum syntacticRole;
            Entity modifierEntity;

            foreach (Entity headEntity in m_domainModel.Entities)
			{
                foreach (Relation headRelation in headEntity.AsHeadRealtions)
				{
                    syntacticRole = headRelation.SyntacticRole;
                    modifierEntity = headRelation.ModifierEntity;
                    
                    GenerateVerbRelations(syntacticRole, headRelation, headEntity, modifierEntity);
                    GenerateGroupBy(syntacticRole, headRelation, headEntity, modifierEntity);
				}
			}
		}


		/// <summary>
		/// Singular and Plural build RelVP and tagged Role productions. Any builds only the Role
		/// form for roles that do not agree with the verb.
		/// </summary>
		void GenerateVerbRelations(SyntacticRoleEnum syntacticRole, Relation relation, Entity verbEntity, Entity nounEntity)
		{
			GenerateVerbRelations(NLINonterminalTagEnum.Singular, syntacticRole, relation, verbEntity, nounEntity);
			GenerateVerbRelations(NLINonterminalTagEnum.Plural, syntacticRole, relation, verbEntity, nounEntity);
            GenerateVerbRelations(NLINonterminalTagEnum.Any, syntacticRole, relation, verbEntity, nounEntity);
		}


		/// <summary>
		/// For each voice that defines the role, and for Singular or Plural only, RelVP for the
		/// noun entity rewrites to the verb's VP that leaves out this role. This is the link from
		/// relative clauses to gapped VPs. For all three tags, Role for the verb entity rewrites to
		/// an optional preposition followed by NP for the noun entity at the same tag.
		/// </summary>
		void GenerateVerbRelations(NLINonterminalTagEnum tag, SyntacticRoleEnum syntacticRole, Relation relation, Entity verbEntity, Entity nounEntity)
		{
			string verbEntityName = verbEntity.Name;
			string nounEntityName = nounEntity.Name;

			foreach (SentenceVoiceEnum voiceEntityName in m_syntacticRoleInfos.SentenceVoices)
			{
				SyntacticRoleInfo syntacticRoleInfo = m_syntacticRoleInfos.SyntacticRoleInfo(voiceEntityName, syntacticRole);

				if (syntacticRoleInfo == null)
				{
					continue;
				}

				if (tag != NLINonterminalTagEnum.Any)
				{
                    // The facts point from the modifier to the head here, while the Role facts
                    // below point from the head to the modifier. In a relative clause the noun is
                    // the head and the verb phrase modifies it.
                    HeadModifierSemanticsBuilder s = new HeadModifierSemanticsBuilder(0, HeadModifierSemanticsBuilder.UnknownIndex, 0, new Fact[] { new Fact(CategoryEnum.SyntacticRole, syntacticRole, Referent.Modifier, Referent.Head), new Fact(CategoryEnum.Relation, relation, Referent.Modifier, Referent.Head) });

					Production p = new Production(NLINonterminal.Create("RelVP", syntacticRole.ToString() + voiceEntityName.ToString(), tag, null, nounEntityName), s, 0);
					// This VP name has to match the one GenerateVPs builds for a single left-out
					// role, namely "No" plus the role plus the voice. Non-agreeing roles ask for
					// the Any-tagged form.
					p.AddGrammarSymbol(NLINonterminal.Create("VP", "No" + syntacticRole.ToString() + voiceEntityName.ToString(), syntacticRoleInfo.AgreesWithVerb ? tag : NLINonterminalTagEnum.Any, null, verbEntityName));
					AddProduction(AddToEnum.Both, p);
				}

				// The NP's position depends on whether a preposition is present: with a
				// preposition such as "to", the NP is at index 1; without one, at 0.
				int preposition = syntacticRoleInfo.SentencePreposition == null ? 0 : 1;
                HeadModifierSemanticsBuilder sb = new HeadModifierSemanticsBuilder(preposition, HeadModifierSemanticsBuilder.UnknownIndex, preposition, new Fact[] { new Fact(CategoryEnum.SyntacticRole, syntacticRole, Referent.Head, Referent.Modifier), new Fact(CategoryEnum.Relation, relation, Referent.Head, Referent.Modifier) });

				Production p2 = new Production(NLINonterminal.Create("Role", syntacticRole.ToString() + voiceEntityName.ToString(), tag, null, verbEntityName), sb, 0);

				if (syntacticRoleInfo.SentencePreposition != null)
				{
					p2.AddGrammarSymbol(CreateNonentityTerminal(syntacticRoleInfo.SentencePreposition, "Preposition"));
				}

				p2.AddGrammarSymbol(NLINonterminal.Create("NP", tag, nounEntityName));
				AddProduction(AddToEnum.Both, p2);
			}
		}

		#endregion // Relations and their Groups bys



		#region Closed Forms
		/// <summary>
		/// Fourth pass. It adds determiners and aggregators first, then the forms of "be". The
		/// parsing grammar gets is and was as Singular and are and were as Plural. The example
		/// grammar gets Be_Example with only was and were, so passive examples come out in the past
		/// tense.
		/// </summary>
		void GenerateClosedForms()
		{
			GenerateDets();


			string beString = "Be";
			GenerateClosedForms(AddToEnum.Both, beString, NLINonterminalTagEnum.Singular, SyntacticCategory.EnglishVerbThirdPersonSingular, new string[] { "is" });
			GenerateClosedForms(AddToEnum.Both, beString, NLINonterminalTagEnum.Singular, new SyntacticCategory(LanguageEnum.English, PartOfSpeechEnum.Verb, NumberEnum.Singular, PersonEnum.Third, TenseEnum.Past, CaseEnum.Any), new string[] { "was" });
            GenerateClosedForms(AddToEnum.Both, beString, NLINonterminalTagEnum.Plural, new SyntacticCategory(LanguageEnum.English, PartOfSpeechEnum.Verb, NumberEnum.Plural, PersonEnum.Any, TenseEnum.Past, CaseEnum.Any), new string[] { "are" });
			GenerateClosedForms(AddToEnum.Both, beString, NLINonterminalTagEnum.Plural, new SyntacticCategory(LanguageEnum.English, PartOfSpeechEnum.Verb, NumberEnum.Plural, PersonEnum.Any, TenseEnum.Past, CaseEnum.Any), new string[] { "were" });

			// Records is and are, and was and were, as replacements of each other in the parsing
			// grammar, as GenerateFromWord does for verb forms.
			m_parsingGrammar.AddReplacement(CreateNonentityTerminal("is", beString), CreateNonentityTerminal("are", beString));
			m_parsingGrammar.AddReplacement(CreateNonentityTerminal("are", beString), CreateNonentityTerminal("is", beString));
            m_parsingGrammar.AddReplacement(CreateNonentityTerminal("was", beString), CreateNonentityTerminal("were", beString));
			m_parsingGrammar.AddReplacement(CreateNonentityTerminal("were", beString), CreateNonentityTerminal("was", beString));

			string beString_Example = "Be_Example";
            GenerateClosedForms(AddToEnum.Example, beString_Example, NLINonterminalTagEnum.Singular, SyntacticCategory.EnglishVerbThirdPersonSingular, new string[] { "was" });
            GenerateClosedForms(AddToEnum.Example, beString_Example, NLINonterminalTagEnum.Plural, new SyntacticCategory(LanguageEnum.English, PartOfSpeechEnum.Verb, NumberEnum.Plural, PersonEnum.Any, TenseEnum.Past, CaseEnum.Any), new string[] { "were" });
        }


		/// <summary>
		/// Adds wrapper nonterminals for every fine tag, then the terminal determiners and
		/// aggregators for selected tags only. A wrapper can be fully expanded only for tags where
		/// the symbols on its right side have terminal productions. For example, DetQuantityKnown
		/// with UnitsOfMass can use DetComparable and AggNumber, since both have UnitsOfMass
		/// productions.
		/// </summary>
		void GenerateDets()
		{
			PassThroughSemanticsBuilder defaultPassThroughSemanticsBuilder = new PassThroughSemanticsBuilder();
            // Shared by the two-symbol determiner productions in the loop below. It adds a
            // ReferenceSet role fact between head and modifier.
            HeadModifierSemanticsBuilder defaultTrimmer = new HeadModifierSemanticsBuilder(0, 0, 1, new Fact[] { new Fact(CategoryEnum.SyntacticRole, SyntacticRoleEnum.ReferenceSet, Referent.Head, Referent.Modifier) });
            // Three aggregating quantifiers for the superlative determiners: EqualTo for the
            // single lowest or highest, MoreThan for one of N highest, and LessThan for one of N
            // lowest.
            DefaultQuantAggSemanticsBuilder highestLowest = new DefaultQuantAggSemanticsBuilder(new ComparativeQuantifier(ComparisonOperatorEnum.EqualTo, true));
			DefaultQuantAggSemanticsBuilder topDown = new DefaultQuantAggSemanticsBuilder(new ComparativeQuantifier(ComparisonOperatorEnum.MoreThan, true));
			DefaultQuantAggSemanticsBuilder bottomUp = new DefaultQuantAggSemanticsBuilder(new ComparativeQuantifier(ComparisonOperatorEnum.LessThan, true));

            foreach (NLINonterminalTagEnum ftag in m_fineNounNumberTags)
            {
                // DetCountable is either the bracketed or the plain at-least-one determiner,
                // passed through unchanged.
                Production prod = new Production(NLINonterminal.Create("DetCountable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetCountableAtLeastOneBrackets", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetCountable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetCountableAtLeastOne", ftag, null));
                AddProduction(AddToEnum.Both, prod);



                #region Summable etc
				// TopAgg symbols are the aggregator word alone. GenerateNPs uses TopAggSummable in
				// front of TopNbar.
				prod = new Production(NLINonterminal.Create("TopAggSummable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
				prod.AddGrammarSymbol(NLINonterminal.Create("AggTotal", ftag, null));
				AddProduction(AddToEnum.Both, prod);

				prod = new Production(NLINonterminal.Create("TopAggAverageable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
				prod.AddGrammarSymbol(NLINonterminal.Create("AggAverage", ftag, null));
				AddProduction(AddToEnum.Both, prod);

				prod = new Production(NLINonterminal.Create("TopAggMinMaxable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
				prod.AddGrammarSymbol(NLINonterminal.Create("AggMinMax", ftag, null));
				AddProduction(AddToEnum.Both, prod);
				#endregion // Summable etc

                #region count
                // A comparative or exact word followed by a number: the trimmer keeps index 0 as
                // head and marks index 1, the value it compares with, as its reference set.
                prod = new Production(NLINonterminal.Create("DetQuantityKnown", ftag, null), defaultTrimmer, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetComparable", ftag, null));
                prod.AddGrammarSymbol(NLINonterminal.Create("AggNumber", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetQuantityKnown", ftag, null), defaultTrimmer, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetExactly", ftag, null));
                prod.AddGrammarSymbol(NLINonterminal.Create("AggNumber", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                // A known quantity may also be stated with just the bracketed or plain "some"
                // determiner, with no number.
                prod = new Production(NLINonterminal.Create("DetQuantityKnown", ftag, null), defaultPassThroughSemanticsBuilder, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetMassSomeBrackets", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetQuantityKnown", ftag, null), defaultPassThroughSemanticsBuilder, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetMassSome", ftag, null));
                AddProduction(AddToEnum.Both, prod);
                #endregion // count

                #region summation
                // A summable quantity can be compared with a percentage, or denied with "no".
                prod = new Production(NLINonterminal.Create("DetSummable", ftag, null), defaultTrimmer, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetComparable", ftag, null));
                prod.AddGrammarSymbol(NLINonterminal.Create("AggPercent", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetSummable", ftag, null), defaultPassThroughSemanticsBuilder, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetNo", ftag, null));
                AddProduction(AddToEnum.Both, prod);
			    #endregion // summation

                #region average
                prod = new Production(NLINonterminal.Create("DetAverageable", ftag, null), defaultTrimmer, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("DetComparable", ftag, null));
                prod.AddGrammarSymbol(NLINonterminal.Create("AggAverage", ftag, null));
                AddProduction(AddToEnum.Both, prod);
                #endregion // average

                #region one or n
                // A min/max-able quantity takes the lowest or highest word, or one of the N lowest
                // or highest. Each choice uses the matching comparative quantifier.
                prod = new Production(NLINonterminal.Create("DetMinMaxable", ftag, null), highestLowest, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("AggMinMax", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetMinMaxable", ftag, null), topDown, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("AggNthHighest", ftag, null));
                AddProduction(AddToEnum.Both, prod);

                prod = new Production(NLINonterminal.Create("DetMinMaxable", ftag, null), bottomUp, 0);
                prod.AddGrammarSymbol(NLINonterminal.Create("AggNthLowest", ftag, null));
                AddProduction(AddToEnum.Both, prod);
                #endregion // one or n
            }

            // The bracketed forms come from the config, while the plain forms are fixed English
            // words. The at-least-one and each determiners are defined for CountableSingular only.
            GenerateDet(m_grammarConfig.SomeCountableBrackets, NLINonterminalTagEnum.CountablePlural, new WeakCountingQuantifier (0, double.MaxValue, true, false), AddToEnum.Both, "DetCountableAtLeastOneBrackets", m_grammarConfig.DetMoreThanCategory);
			GenerateDet("at least one", NLINonterminalTagEnum.CountableSingular, new WeakCountingQuantifier (1, double.MaxValue, true, false), AddToEnum.Both, "DetCountableAtLeastOne", m_grammarConfig.DetMoreThanCategory);

            GenerateDet(m_grammarConfig.SomeBrackets, NLINonterminalTagEnum.MassSinglular, new WeakCountingQuantifier (0, double.MaxValue, true, false), AddToEnum.Both, "DetMassSomeBrackets", m_grammarConfig.DetMoreThanCategory);
            GenerateDet("some", NLINonterminalTagEnum.MassSinglular, new WeakCountingQuantifier (0, double.MaxValue, true, false), AddToEnum.Both, "DetMassSome", m_grammarConfig.DetMoreThanCategory);

            GenerateDet("each", NLINonterminalTagEnum.CountableSingular, new GroupingQuantifier (1000), AddToEnum.Both, "DetCountableEach", m_grammarConfig.DetExactlyCategory);
            
            // "no" is defined for CountablePlural and MassSinglular, so DetSummable's "no" choice
            // exists only at those tags.
            GenerateDet("no", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.CountablePlural, NLINonterminalTagEnum.MassSinglular }, new WeakCountingQuantifier(double.MinValue, 0, 500, true, false), AddToEnum.Both, "DetNo", m_grammarConfig.DetExactlyCategory);
            // "more than" and "less than" share the DetComparable symbol and differ in operator
            // and word category. "exactly" has its own DetExactly symbol for the same four tags.
            GenerateDet("more than", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.CountablePlural, NLINonterminalTagEnum.NumberOfCountable, NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.UnitsOfMass }, new ComparativeQuantifier(ComparisonOperatorEnum.MoreThan, false), AddToEnum.Both, "DetComparable", m_grammarConfig.DetMoreThanCategory);
            GenerateDet("less than", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.CountablePlural, NLINonterminalTagEnum.NumberOfCountable, NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.UnitsOfMass }, new ComparativeQuantifier(ComparisonOperatorEnum.LessThan, true), AddToEnum.Both, "DetComparable", m_grammarConfig.DetLessThanCategory);
            GenerateDet("exactly", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.CountablePlural, NLINonterminalTagEnum.NumberOfCountable, NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.UnitsOfMass }, new ComparativeQuantifier(ComparisonOperatorEnum.EqualTo, false), AddToEnum.Both, "DetExactly", m_grammarConfig.DetExactlyCategory);


            string n1 = "N";
            // The number word is written as "N" and carries a default integer query parameter N of
            // 10. GenerateAggregator attaches it as a fact.
            GenerateAggregator(n1, new NLINonterminalTagEnum[] { NLINonterminalTagEnum.CountablePlural, NLINonterminalTagEnum.UnitsOfMass }, new NumberAggregator("N", 10), AddToEnum.Both, "AggNumber", m_grammarConfig.DetExactlyCategory, new QueryParameter[] { new QueryParameter("N", QueryParameterTypeEnum.Integer, null, 10.0) });

            string n2 = "N% of total";
            GenerateAggregator(n2, new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new PercentOfSumAggregator(.1), AddToEnum.Both, "AggPercent", m_grammarConfig.DetExactlyCategory, new QueryParameter[] { new QueryParameter("N", QueryParameterTypeEnum.Integer, null, 10.0) });

            GenerateAggregator("total", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new SumAggregator(), AddToEnum.Both, "AggTotal", m_grammarConfig.DetExactlyCategory, null);

            GenerateAggregator("average", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new AverageAggregator(), AddToEnum.Both, "AggAverage", m_grammarConfig.DetExactlyCategory, null);

            // AggMinMax gets two surface choices, "the lowest" and "the highest". The one-of-N
            // forms carry a default N of 5.
            GenerateAggregator("the lowest", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new BottomAggregator(0, 0), AddToEnum.Both, "AggMinMax", m_grammarConfig.DetTopBottomCategory, null);
            GenerateAggregator("one of N lowest", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new BottomAggregator(0, 4), AddToEnum.Both, "AggNthLowest", m_grammarConfig.DetTopBottomCategory, new QueryParameter[] { new QueryParameter("N", QueryParameterTypeEnum.Integer, null, 5.0) });

            GenerateAggregator("the highest", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new TopAggregator(0, 0), AddToEnum.Both, "AggMinMax", m_grammarConfig.DetTopBottomCategory, null);
            GenerateAggregator("one of N highest", new NLINonterminalTagEnum[] { NLINonterminalTagEnum.MassSinglular, NLINonterminalTagEnum.NumberOfCountable }, new TopAggregator(0, 4), AddToEnum.Both, "AggNthHighest", m_grammarConfig.DetTopBottomCategory, new QueryParameter[] { new QueryParameter("N", QueryParameterTypeEnum.Integer, null, 5.0) });
        }

        /// <summary>
        /// Single-tag overload that wraps the tag in a one-element array.
        /// </summary>
        void GenerateDet(string surfaceForm, NLINonterminalTagEnum ftag, Quantifier quantifier, AddToEnum addTo, string category, string wordCategory)
        {
            GenerateDet(surfaceForm, new NLINonterminalTagEnum[] { ftag }, quantifier, addTo, category, wordCategory);
        }

		/// <summary>
		/// One QuantSemanticsBuilder, whose surface and base form are both the word, is shared by
		/// every production made here. Each tag gets one production that rewrites the tagged
		/// category to the word as a terminal.
		/// </summary>
		void GenerateDet(string surfaceForm, IEnumerable<NLINonterminalTagEnum> ftags, Quantifier quantifier, AddToEnum addTo, string category, string wordCategory)
		{
			QuantSemanticsBuilder sb = new QuantSemanticsBuilder(surfaceForm, surfaceForm, SyntacticCategory.EnglishDeterminer, quantifier);

			foreach (NLINonterminalTagEnum ftag in ftags)
			{
				Production p = new Production(NLINonterminal.Create(category, ftag, null), sb, 0);
				p.AddGrammarSymbol(CreateNonentityTerminal(surfaceForm, wordCategory));
				AddProduction(addTo, p);
			}
		}


		/// <summary>
		/// Combines the aggregator semantics with a pass-through of index 0. When query parameters
		/// are given, that pass-through also attaches a DefaultQueryParameters fact holding them.
		/// One production per tag rewrites the category to the word's terminal, and all of them
		/// share the same combined builder.
		/// </summary>
		void GenerateAggregator(string surfaceForm, IEnumerable<NLINonterminalTagEnum> ftags, Aggregator aggregator, AddToEnum addTo, string category, string wordCategory, IEnumerable<QueryParameter> queryParams)
		{
			AggregatorSemanticsBuilder sb = new AggregatorSemanticsBuilder(surfaceForm, surfaceForm, SyntacticCategory.EnglishDeterminer, aggregator);

			// A null parameter list passes null facts, so aggregators without a number, such as
			// "total", add no default parameters.
			PassThroughSemanticsBuilder setMethodSemanticsBuilder = new PassThroughSemanticsBuilder(0, (queryParams == null) ? null : new Fact[] { new Fact(CategoryEnum.DefaultQueryParameters, true, Referent.Head, queryParams) });

			CompositionSemanticsBuilder csb = new CompositionSemanticsBuilder(new ISemanticsBuilder[] { sb, setMethodSemanticsBuilder });

			foreach (NLINonterminalTagEnum ftag in ftags)
			{
				Production p = new Production(NLINonterminal.Create(category, ftag, null), csb, 0);
				p.AddGrammarSymbol(CreateNonentityTerminal(surfaceForm, wordCategory));
				AddProduction(addTo, p);
			}
		}


		/// <summary>
		/// Adds one production per surface form. Each rewrites the tagged category to a terminal
		/// whose category is the category string itself, for example Be to "is".
		/// </summary>
		void GenerateClosedForms(AddToEnum addTo, string categoryString, NLINonterminalTagEnum tag, SyntacticCategory syntacticCategory, IEnumerable<string> surfaceForms)
		{
			foreach (string sf in surfaceForms)
			{
				WordSemanticsBuilder sb = new WordSemanticsBuilder(sf, sf, syntacticCategory, null);
				Production p = new Production(NLINonterminal.Create(categoryString, tag, null), sb, 0);
				p.AddGrammarSymbol(CreateNonentityTerminal(sf, categoryString));
				AddProduction(addTo, p);
			}
		}
		#endregion // Closed Forms



		#region Create Terminals
		/// <summary>
		/// An explicit category is used as given. Only a null category is looked up from the
		/// surface form in the domain model.
		/// </summary>
		NLITerminal CreateNonentityTerminal(string surfaceForm, string category)
		{
			if (category == null)
			{ 
				category = m_domainModel.WordCategory(surfaceForm);
			}

			return NLITerminal.Create(surfaceForm, category);
		}


		/// <summary>
		/// Returns one terminal per category, collected in a Set. A null or empty category list is
		/// replaced by a single fallback category, so every entity word still gets at least one
		/// terminal.
		/// </summary>
		IEnumerable<NLITerminal> CreateEntityTerminals(string surfaceForm, IEnumerable<string> categories)
		{
			if (categories.IsEmptyOrNull())
			{
				categories = new string[1] { "Uknown" };
			}

			Set<NLITerminal> result = new Set<NLITerminal>();

			foreach (string category in categories)
			{
				result.Add(NLITerminal.Create(surfaceForm, category));
			}

			return result;
		}


		void CheckSurfaceFormAndCategory(string surfaceForm, string category)
		{
			string knownCategory;

			m_surfaceFormaToCategory.TryGetValue(surfaceForm, out knownCategory);

			m_surfaceFormaToCategory[surfaceForm] = category;
		}
		#endregion // Create Terminals


		#region Generate Frames
		/// <summary>
		/// For every nonterminal in the parsing grammar whose category is listed in the config's
		/// ReplaceableWithCategories or InsertableCategories, adds a production that rewrites the
		/// nonterminal to a frame terminal wrapping itself. Its word builder uses the nonterminal's
		/// string as both forms. These productions go only to the parsing grammar, which Generate
		/// then scans for frame terminals.
		/// </summary>
		void GenerateFrames()
		{
            foreach (INonterminalSymbol owner in m_parsingGrammar.NonterminalSymbols)
			{
				NLINonterminal nonterminal = owner as NLINonterminal;

                if (nonterminal != null)
				{
                    if (Custom.CollectionMethods.Contains(m_grammarConfig.ReplaceableWithCategories, nonterminal.Category) ||
						Custom.CollectionMethods.Contains(m_grammarConfig.InsertableCategories, nonterminal.Category))
					{
                        WordSemanticsBuilder sb = new WordSemanticsBuilder(nonterminal.ToString(), nonterminal.ToString(), SyntacticCategory.EnglishNounBase, null);
                        Production p = new Production(nonterminal, sb, 0);
						p.AddGrammarSymbol(new NLIFrameTerminal(nonterminal));
						m_parsingGrammar.AddProduction(p);
					}
				}
			}
		}
		#endregion // Generate Frames



		#region Utilities
		/// <summary>
		/// Sends a production to the parsing grammar, the example grammar, or both. With Both, the
		/// same Production instance is passed to each grammar's AddProduction.
		/// </summary>
		void AddProduction(AddToEnum which, Production production)
		{
			if (which == AddToEnum.Parsing || which == AddToEnum.Both)
			{
				m_parsingGrammar.AddProduction(production);
			}

			if (which == AddToEnum.Example || which == AddToEnum.Both)
			{
				m_exampleGrammar.AddProduction(production);
			}
		}


		/// <summary>
		/// Each flag helper below returns true only when the named entity property holds the
		/// boolean true according to HasPropertyValue.
		/// </summary>
		bool RequiresRelC(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.RequiresRelC, true);
		}


		bool RequiresRelCForGroupBy(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.RequiresRelCForGroupBy, true);
		}


		bool IsInstanceSelectable(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsInstanceSelectable, true);
		}


		bool IsCountable(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsCountable, true);
		}


		/// <summary>
		/// Mass is checked before countable in CreateNouns, so this flag decides which fine tags
		/// yield nouns.
		/// </summary>
		bool IsMass(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsMass, true);
		}


		bool HasKnownQuantity(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.HasQuantityKnown, true);
		}


		bool IsSummable(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsSummable, true);
		}


		bool IsAverageable(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsAverageable, true);
		}


		bool IsMinMaxable(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.IsMinMaxable, true);
		}


		bool MustBeUsedOnlyWithCaseFrame(Entity entity)
		{
			return entity.HasPropertyValue<bool>(EntityPropertyKeyEnum.RequiresRelC, true);
		}
		#endregion // Utilities



		#region Private Data 
		/// <summary>
		/// Routes a production to the parsing grammar, the example grammar, or both.
		/// </summary>
		enum AddToEnum { Parsing, Example, Both }

		Jalrelix.DomainModelling.DomainModel m_domainModel;
		GrammarConfig m_grammarConfig;
		Inflector m_inflector;

		NLIGrammar m_parsingGrammar;
		NLIGrammar m_exampleGrammar;


		/// <summary>
		/// Gives the sentence voices, the role order for each voice, and the per-voice role info
		/// (optional, agreeing, prepositions and conjunctions) that the VP, role and
		/// relative-clause builders read.
		/// </summary>
		DefaultSyntacticRoleInfos m_syntacticRoleInfos = new DefaultSyntacticRoleInfos();


		List<NLINonterminalTagEnum> m_coarseNounNumberTags = new List<NLINonterminalTagEnum>();
		/// <summary>
		/// Filled by the constructor with the six fine noun number tags and read by every per-tag
		/// loop.
		/// </summary>
		List<NLINonterminalTagEnum> m_fineNounNumberTags = new List<NLINonterminalTagEnum>();
		Dictionary<string, string> m_surfaceFormaToCategory = new Dictionary<string, string>();
		#endregion // Private Data
	}
}
