/*
 * Kinds of booking conflict. The members take the implicit values 0, 1 and 2 in order, so
 * reordering them changes any stored or serialized numbers.
 */
namespace ValmeRex.Services.DTOs;

public enum BookingConflictKind
{
    SamePatient,
    SameResource,
    SameDoctor
}
