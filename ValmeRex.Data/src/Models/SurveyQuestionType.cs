/*
 * Question formats available in a survey, including an NPS question.
 */
namespace ValmeRex.Data.Models;

public enum SurveyQuestionType { Rating, Text, YesNo, MultipleChoice, NPS }
