/*
 * Turns one patient's record, visits and allergies into a single indented FHIR Bundle JSON string
 * built from mutable JsonNode objects. Build walks the visits in date order and, for each one,
 * emits an Encounter followed by its vital-sign Observations, Conditions and MedicationRequests,
 * then appends the allergies. Each entry's fullUrl is a urn:uuid reference, and the other
 * resources point back to it. Helpers shape shared pieces such as codings, UCUM quantities and
 * ids, and Observation ids come from hashing the visit id with a per-sign suffix. A final
 * RemoveNulls pass strips the null and empty-string fields the builders leave behind.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using ValmeRex.Data.Models;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Builds a FHIR R4 Bundle (collection) from a patient and their clinical history,
    /// mapping to interoperable terminologies: LOINC for vital signs and ICD-10 for
    /// diagnoses; prescriptions carry their medication as text. Deterministic ids are
    /// derived from the source entity ids so a re-export maps onto the same resources.
    /// </summary>
    public static class FhirBundleBuilder
    {
        /// <summary>
        /// Code-system URIs placed in the system field of codings and quantities; Quantity uses
        /// Ucum for every measured value.
        /// </summary>
        private const string Loinc = "http://loinc.org";
        private const string Ucum = "http://unitsofmeasure.org";
        private const string Icd10 = "http://hl7.org/fhir/sid/icd-10";

        /// <summary>
        /// Shared options created once, so the returned JSON is pretty-printed.
        /// </summary>
        private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

        /// <summary>
        /// generatedAt only feeds the bundle timestamp, and resource dates come from visit dates.
        /// The visits and allergies sequences are each enumerated once here.
        /// </summary>
        public static string Build(
            Patient patient,
            IEnumerable<Examination> visits,
            IEnumerable<PatientAllergy> allergies,
            DateTime generatedAt)
        {
            var entries = new JsonArray();
            // Encounter, Observation, Condition and MedicationRequest subjects and the
            // AllergyIntolerance patient all reuse this string, so it must match the fullUrl that
            // Entry gives the Patient entry.
            string patientRef = Ref(patient.Id);

            entries.Add(Entry(patient.Id, PatientResource(patient)));

            // Ascending date order puts encounters in chronological order, and each visit's own
            // resources follow its Encounter directly.
            foreach (var visit in visits.OrderBy(v => v.Date))
            {
                // Computed once per visit and passed to the child resources so they link to this
                // Encounter's fullUrl.
                string encounterRef = Ref(visit.Id);
                entries.Add(Entry(visit.Id, new JsonObject
                {
                    ["resourceType"] = "Encounter",
                    ["id"] = Id(visit.Id),
                    ["status"] = "finished",
                    ["class"] = new JsonObject
                    {
                        ["system"] = "http://terminology.hl7.org/CodeSystem/v3-ActCode",
                        ["code"] = "AMB",
                        ["display"] = "ambulatory",
                    },
                    ["subject"] = new JsonObject { ["reference"] = patientRef },
                    ["period"] = new JsonObject { ["start"] = DateTimeText(visit.Date) },
                }));

                // VitalSigns is lazy, and this loop runs it, adding zero to six Observations
                // depending on which readings are positive.
                foreach (var obs in VitalSigns(visit, patientRef, encounterRef))
                {
                    entries.Add(obs);
                }

                // Two sources become one tuple stream: linked ICD code rows and diagnosis rows.
                // Each source skips deleted rows and rows whose referenced record is missing. The
                // row id, not the ICD code, becomes the Condition id, so the same code recorded
                // twice yields two Conditions.
                var codings = visit.IcdCodes.Where(c => !c.IsDeleted && c.IcdCode != null)
                    .Select(c => (Id: c.Id, Code: c.IcdCode!.Code, Desc: c.IcdCode.Description))
                    .Concat(visit.Diagnoses.Where(d => !d.IsDeleted && d.Diagnosis != null)
                        .Select(d => (Id: d.Id, Code: d.Diagnosis!.IcdCode, Desc: d.Diagnosis.Name)));

                foreach (var (codeId, icdText, desc) in codings)
                {
                    // The description goes in as text, and an ICD-10 coding is added only when a
                    // code string exists, so a diagnosis without a code still exports as a
                    // text-only Condition.
                    var code = new JsonObject { ["text"] = desc };
                    if (!string.IsNullOrWhiteSpace(icdText))
                    {
                        code["coding"] = new JsonArray
                        {
                            new JsonObject { ["system"] = Icd10, ["code"] = icdText, ["display"] = desc },
                        };
                    }

                    entries.Add(Entry(codeId, new JsonObject
                    {
                        ["resourceType"] = "Condition",
                        ["id"] = Id(codeId),
                        ["category"] = new JsonArray
                        {
                            Concept("http://terminology.hl7.org/CodeSystem/condition-category", "encounter-diagnosis", "Encounter Diagnosis"),
                        },
                        ["code"] = code,
                        ["subject"] = new JsonObject { ["reference"] = patientRef },
                        ["encounter"] = new JsonObject { ["reference"] = encounterRef },
                        ["recordedDate"] = DateTimeText(visit.Date),
                    }));
                }

                // Prescriptions without a medication record are skipped entirely rather than
                // exported without a drug.
                foreach (var prescription in visit.Prescriptions.Where(p => !p.IsDeleted && p.Medication != null))
                {
                    var med = prescription.Medication!;
                    // Usage name and notes are joined with a dash, skipping blank parts. Usage
                    // "Twice daily" and notes "after meals" give "Twice daily — after meals", and
                    // with both blank the result is empty.
                    string instructions = string.Join(" — ", new[]
                    {
                        prescription.MedicationUsage?.Name,
                        prescription.Notes,
                    }.Where(t => !string.IsNullOrWhiteSpace(t)));

                    // The medication text joins name, strength and dosage form with spaces and
                    // drops blanks, so "Paracetamol", "500 mg" and "tablet" give "Paracetamol 500
                    // mg tablet".
                    var request = new JsonObject
                    {
                        ["resourceType"] = "MedicationRequest",
                        ["id"] = Id(prescription.Id),
                        ["status"] = "completed",
                        ["intent"] = "order",
                        ["medicationCodeableConcept"] = new JsonObject
                        {
                            ["text"] = string.Join(" ", new[] { med.Name, med.Strength, med.DosageForm }.Where(t => !string.IsNullOrWhiteSpace(t))),
                        },
                        ["subject"] = new JsonObject { ["reference"] = patientRef },
                        ["encounter"] = new JsonObject { ["reference"] = encounterRef },
                        ["authoredOn"] = DateTimeText(visit.Date),
                    };
                    // dosageInstruction appears only when there is text or a positive duration, so
                    // an empty dosage object is not written.
                    if (instructions.Length > 0 || prescription.Duration > 0)
                    {
                        var dosage = new JsonObject();
                        if (instructions.Length > 0)
                        {
                            dosage["text"] = instructions;
                        }

                        // A duration of 7 becomes boundsDuration {value 7, unit "days", UCUM code
                        // "d"}, while zero or a negative value means no timing.
                        if (prescription.Duration > 0)
                        {
                            dosage["timing"] = new JsonObject
                            {
                                ["repeat"] = new JsonObject
                                {
                                    ["boundsDuration"] = Quantity(prescription.Duration, "days", "d"),
                                },
                            };
                        }

                        request["dosageInstruction"] = new JsonArray { dosage };
                    }

                    entries.Add(Entry(prescription.Id, request));
                }
            }

            // Allergies are added after all visits, in the order supplied, and carry no encounter
            // link.
            foreach (var allergy in allergies.Where(a => !a.IsDeleted))
            {
                // Inactive and Resolved map to their FHIR codes, and any other status value falls
                // through to active. A blank reaction sets reaction to null, which RemoveNulls
                // later drops.
                entries.Add(Entry(allergy.Id, new JsonObject
                {
                    ["resourceType"] = "AllergyIntolerance",
                    ["id"] = Id(allergy.Id),
                    ["clinicalStatus"] = Concept(
                        "http://terminology.hl7.org/CodeSystem/allergyintolerance-clinical",
                        allergy.Status switch
                        {
                            AllergyStatus.Inactive => "inactive",
                            AllergyStatus.Resolved => "resolved",
                            _ => "active",
                        }),
                    // Documented free-text wins over a catalog allergen name;
                    // the catalog row is only the fallback.
                    ["code"] = new JsonObject { ["text"] = allergy.AllergenName ?? allergy.Allergen?.Name },
                    ["patient"] = new JsonObject { ["reference"] = patientRef },
                    ["reaction"] = string.IsNullOrWhiteSpace(allergy.Reaction) ? null : new JsonArray
                    {
                        new JsonObject
                        {
                            // Severity is compared case-insensitively. Only mild and severe pass
                            // through, and null or any other text becomes moderate.
                            ["manifestation"] = new JsonArray { new JsonObject { ["text"] = allergy.Reaction } },
                            ["severity"] = allergy.Severity?.ToLowerInvariant() switch
                            {
                                "mild" => "mild",
                                "severe" => "severe",
                                _ => "moderate",
                            },
                        },
                    },
                }));
            }

            // The bundle id is a fresh random Guid on every call, unlike the resource ids, so it
            // changes between exports. generatedAt is converted to UTC before it is formatted with
            // a literal Z, and ToUniversalTime treats a value of unspecified kind as local time.
            var bundle = new JsonObject
            {
                ["resourceType"] = "Bundle",
                ["id"] = Id(Guid.NewGuid()),
                ["type"] = "collection",
                ["timestamp"] = generatedAt.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture),
                ["entry"] = entries,
            };

            // Runs last, after every field is set, because several builders assign values that may
            // be null or empty, such as the patient code, texts and reaction.
            RemoveNulls(bundle);
            return bundle.ToJsonString(Indented);
        }

        /// <summary>
        /// Optional fields are attached only when they hold data, and active is the inverse of the
        /// soft-delete flag.
        /// </summary>
        private static JsonObject PatientResource(Patient patient)
        {
            var resource = new JsonObject
            {
                ["resourceType"] = "Patient",
                ["id"] = Id(patient.Id),
                ["identifier"] = new JsonArray
                {
                    new JsonObject { ["system"] = "urn:calnoto:patient-code", ["value"] = patient.Code },
                },
                ["active"] = !patient.IsDeleted,
                ["name"] = new JsonArray { new JsonObject { ["text"] = patient.Name } },
            };

            // Non-blank phones keep their order and the email goes after them. telecom is omitted
            // when none remain.
            var telecom = new List<JsonNode>();
            telecom.AddRange(new[] { patient.Phone01, patient.Phone02, patient.Phone03 }
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => (JsonNode)new JsonObject { ["system"] = "phone", ["value"] = p }));
            if (!string.IsNullOrWhiteSpace(patient.Email))
            {
                telecom.Add(new JsonObject { ["system"] = "email", ["value"] = patient.Email });
            }

            if (telecom.Count > 0)
            {
                resource["telecom"] = new JsonArray(telecom.ToArray());
            }

            // A null gender or name yields null. After trimming and lower-casing, the listed
            // spellings map to male or female, an empty name gives no gender, and any other text
            // gives unknown.
            string? gender = patient.Gender?.Name?.Trim().ToLowerInvariant() switch
            {
                "male" or "ذكر" => "male",
                "female" or "أنثى" or "انثى" => "female",
                "" or null => null,
                _ => "unknown",
            };
            if (gender != null)
            {
                resource["gender"] = gender;
            }

            // A default DateTime counts as no birth date; otherwise only the date part is written.
            if (patient.BirthDate != default)
            {
                resource["birthDate"] = patient.BirthDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrWhiteSpace(patient.Address))
            {
                resource["address"] = new JsonArray { new JsonObject { ["text"] = patient.Address } };
            }

            return resource;
        }

        /// <summary>
        /// Wraps a resource as a bundle entry whose fullUrl is the urn:uuid form of the id, the
        /// same string other resources use in their references.
        /// </summary>
        private static JsonObject Entry(Guid id, JsonObject resource) => new()
        {
            ["fullUrl"] = Ref(id),
            ["resource"] = resource,
        };

        /// <summary>
        /// Produces a CodeableConcept holding a single coding. display is left out when it is not
        /// given, as in the allergy clinical status.
        /// </summary>
        private static JsonObject Concept(string system, string code, string? display = null)
        {
            var coding = new JsonObject { ["system"] = system, ["code"] = code };
            if (display != null)
            {
                coding["display"] = display;
            }

            return new JsonObject
            {
                ["coding"] = new JsonArray { coding },
            };
        }

        /// <summary>
        /// Rounds to two decimals, so 37.456 becomes 37.46, and tags the UCUM system and code
        /// alongside the readable unit.
        /// </summary>
        private static JsonObject Quantity(double value, string unit, string code) => new()
        {
            ["value"] = Math.Round(value, 2),
            ["unit"] = unit,
            ["system"] = Ucum,
            ["code"] = code,
        };

        /// <summary>
        /// Yields "urn:uuid:" followed by the hyphenated 36-character form from Id.
        /// </summary>
        private static string Ref(Guid id) => "urn:uuid:" + Id(id);

        /// <summary>
        /// The "D" format gives lowercase hex in 8-4-4-4-12 groups.
        /// </summary>
        private static string Id(Guid id) => id.ToString("D");

        /// <summary>Stable sub-resource id derived from the source entity, so regenerations line up.</summary>
        private static Guid DerivedId(Guid source, string suffix)
        {
            // The source id in hyphen-free N form is concatenated with the suffix and hashed. MD5
            // yields exactly the 16 bytes the Guid constructor needs, so the same visit and suffix
            // give the same Guid every time.
            byte[] hash = System.Security.Cryptography.MD5.HashData(
                System.Text.Encoding.UTF8.GetBytes(source.ToString("N") + suffix));
            return new Guid(hash);
        }

        /// <summary>
        /// Keeps only the calendar date and drops the time of day, so encounters, conditions,
        /// requests and observations carry day precision.
        /// </summary>
        private static string DateTimeText(DateTime time) => time.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds a vital-sign Observation entry. DerivedId is deterministic, so its two calls here
        /// give a matching fullUrl and id.
        /// </summary>
        private static JsonObject Observation(Guid visitId, string suffix, string code, string? display, string patientRef, string encounterRef, DateTime time, JsonObject value) => Entry(DerivedId(visitId, suffix), new JsonObject
        {
            ["resourceType"] = "Observation",
            ["id"] = Id(DerivedId(visitId, suffix)),
            ["status"] = "final",
            ["category"] = new JsonArray
            {
                Concept("http://terminology.hl7.org/CodeSystem/observation-category", "vital-signs", "Vital Signs"),
            },
            ["code"] = Concept(Loinc, code, display),
            ["subject"] = new JsonObject { ["reference"] = patientRef },
            ["encounter"] = new JsonObject { ["reference"] = encounterRef },
            ["effectiveDateTime"] = DateTimeText(time),
            ["valueQuantity"] = value,
        });

        /// <summary>
        /// Iterator that yields one Observation per positive reading, so a zero or negative value
        /// is treated as not recorded. Each sign uses its own suffix, which keeps ids distinct
        /// within a visit.
        /// </summary>
        private static IEnumerable<JsonObject> VitalSigns(Examination visit, string patientRef, string encounterRef)
        {
            if (visit.Temperature > 0)
            {
                yield return Observation(visit.Id, "temp", "8310-5", "Body temperature", patientRef, encounterRef, visit.Date, Quantity(visit.Temperature, "°C", "Cel"));
            }

            if (visit.Weight > 0)
            {
                yield return Observation(visit.Id, "weight", "29463-7", "Body weight", patientRef, encounterRef, visit.Date, Quantity(visit.Weight, "kg", "kg"));
            }

            if (visit.HeartRate > 0)
            {
                yield return Observation(visit.Id, "hr", "8867-4", "Heart rate", patientRef, encounterRef, visit.Date, Quantity(visit.HeartRate, "beats/minute", "/min"));
            }

            if (visit.RespiratoryRate > 0)
            {
                yield return Observation(visit.Id, "rr", "9279-1", "Respiratory rate", patientRef, encounterRef, visit.Date, Quantity(visit.RespiratoryRate, "breaths/minute", "/min"));
            }

            if (visit.SpO2 > 0)
            {
                yield return Observation(visit.Id, "spo2", "59408-5", "Oxygen saturation in Arterial blood by Pulse oximetry", patientRef, encounterRef, visit.Date, Quantity(visit.SpO2, "%", "%"));
            }

            // Blood pressure needs both readings above zero; one alone produces nothing.
            if (visit.BloodPressureHigh > 0 && visit.BloodPressureLow > 0)
            {
                // Observation requires a value, so an empty object is passed and then removed. The
                // two readings go into systolic and diastolic components instead.
                var bp = Observation(visit.Id, "bp", "85354-9", "Blood pressure panel", patientRef, encounterRef, visit.Date, new JsonObject());
                // Observation returns the entry wrapper, so the resource is taken from it before
                // editing.
                var resource = (JsonObject)bp["resource"]!;
                resource.Remove("valueQuantity");
                resource["component"] = new JsonArray(
                    new JsonObject
                    {
                        ["code"] = Concept(Loinc, "8480-6", "Systolic blood pressure"),
                        ["valueQuantity"] = Quantity(visit.BloodPressureHigh, "mmHg", "mm[Hg]"),
                    },
                    new JsonObject
                    {
                        ["code"] = Concept(Loinc, "8462-4", "Diastolic blood pressure"),
                        ["valueQuantity"] = Quantity(visit.BloodPressureLow, "mmHg", "mm[Hg]"),
                    });
                yield return bp;
            }
        }

        /// <summary>Recursively drops nulls and empty strings so the JSON stays lean and schema-clean.</summary>
        private static void RemoveNulls(JsonNode? node)
        {
            // Null-valued properties and empty string values are removed. Whitespace-only strings,
            // numbers, booleans and empty objects or arrays are kept.
            if (node is JsonObject obj)
            {
                // Keys are collected into a list first, so removal does not alter the object while
                // it is being enumerated.
                foreach (var key in obj.Where(p => p.Value == null || (p.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String && string.IsNullOrEmpty(v.GetValue<string>()))).Select(p => p.Key).ToList())
                {
                    obj.Remove(key);
                }

                // Recursion happens after removal, so only surviving children are visited.
                foreach (var (_, child) in obj)
                {
                    RemoveNulls(child);
                }
            }
            else if (node is JsonArray arr)
            {
                // Array elements are not removed themselves; only their contents are cleaned.
                foreach (var child in arr)
                {
                    RemoveNulls(child);
                }
            }
        }
    }
}
