using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.Utility;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// A sentence for a membership relation
	/// </summary>
	public class SampleSentence
	{
		/// <summary>
		/// The parts of the sentence
		/// </summary>
		public Model.Entity SubjectEntity;

		/// <summary>
		/// The parts of the sentence
		/// </summary>
		public Model.Entity ObjectEntity;

		/// <summary>
		/// The parts of the sentence
		/// </summary>
		public Model.Entity VerbEntity;
		
		/// <summary>
		/// Build a list of sample sentences for a given entity
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="entity">The concept we are asking for samples</param>
		/// <returns>List of sample sentences</returns>
		public static List<SampleSentence> BuildSamples(Model model, Model.Entity entity)
		{
			// Measures and non-measures use different sentence shapes, so the category string
			// decides which builder runs.
			if (entity.IsMeasure)
			{
				return BuildMeasureSamples(model, entity);
			}
			else
			{
				return BuildSubjectSamples(model, entity);
			}
		}

		#region Implementation

		/// <summary>
		/// Build samples for a measure
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="entity">The measure entity</param>
		/// <returns>List of sample sentences</returns>
		private static List<SampleSentence> BuildMeasureSamples(Model model, Model.Entity entity)
		{
			List<SampleSentence> measureSentences = new List<SampleSentence>();
			// Every entity that relates to the measure acts as the verb; each of its other subject
			// relations yields one sentence, so one verb with two subjects gives two samples.
			foreach (Model.Entity subject in model.Entities)
			{
				Model.Relation relation = subject.GetRelation(entity);
				if (relation != null)
				{
					foreach (Model.Relation r in subject.Relations)
					{
						// Skips the link back to the measure itself so it is not offered as its
						// own subject.
						if (r.Entity != entity.Name)
						{
							if (r.SyntaticRole == SyntacticRoleEnum.Subject.ToString())
							{
								// FindEntity throws if a relation names an entity missing from the
								// model.
								measureSentences.Add(new SampleSentence(model.FindEntity(r.Entity), subject, entity));
							}
						}
					}
				}
			}
			return measureSentences;
		}

		/// <summary>
		/// Build samples for a subject
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="entity">The subject entity</param>
		/// <returns>List of sample sentences</returns>
		private static List<SampleSentence> BuildSubjectSamples(Model model, Model.Entity entity)
		{
			#region Input Validation

			#endregion

			List<SampleSentence> measureSentences = new List<SampleSentence>();
			foreach (Model.Entity subject in model.Entities)
			{
				Model.Relation relation = subject.GetRelation(entity);
				// Only verbs where this entity plays the subject qualify; GetSyntaticRole throws
				// if the stored role string is not a valid enum name.
				if (relation != null && relation.GetSyntaticRole() == SyntacticRoleEnum.Subject)
				{
					foreach (Model.Relation r in subject.Relations)
					{
						if (r.GetSyntaticRole() == SyntacticRoleEnum.Object)
						{
							// One sentence per object relation of the verb, with this entity as
							// subject.
							measureSentences.Add(new SampleSentence(entity, subject, model.FindEntity(r.Entity)));
						}
					}
				}
			}
			// Empty when no verb relates to the entity.
			return measureSentences;
		}

		/// <summary>
		/// Empty sample sentence
		/// </summary>
		public SampleSentence()
		{
		}
		
		/// <summary>
		/// Sample sentence for a subject
		/// </summary>
		/// <param name="subjectEntity">Entity</param>
		/// <param name="verbEntity">Entity</param>
		/// <param name="objectEntity">Entity</param>
		private SampleSentence(Model.Entity subjectEntity, Model.Entity verbEntity, Model.Entity objectEntity)
		{
			#region Validation and reconstitution

			#endregion

			SubjectEntity = subjectEntity;
			VerbEntity = verbEntity;
			ObjectEntity = objectEntity;
		}
		#endregion
	}
}
