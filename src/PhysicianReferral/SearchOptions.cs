/*
 * Numbers the criteria a physician search can offer; each member carries an explicit code, and the
 * codes jump from 15 to 19.
 */
namespace PhysicianReferral
{
    public enum SearchOptions
    {
        MedicalGroup = 0,
        ZipCode = 1,
        Education = 2,
        Gender = 3,
        AgeRange = 4,
        Name = 5,
        Location = 6,
        Weekends = 7,
        Weekdays = 8,
        Evenings = 9,
        Ethnicity = 10,
        Interest = 11,
        Language = 12,
        Affiliation = 13,
        Insurance = 14,
        Specialty = 15,
        FacilitySpecificUdf1 = 19,
        SearchAgainWithoutName = 20,
    }
}
