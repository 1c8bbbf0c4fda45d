/*
 * Common metadata that each device measurement DTO inherits, plus the serializable types it
 * references. These are the configuration a probe ran with, and the session that ties a study, a
 * subject and an operator together. Most base members are virtual so a device DTO can override
 * them. TimeOfMeasurement, MeasurementConfiguration and Session are exceptions. MeasurementSubject
 * and MeasurementOperator both implement IPerson and repeat the same name, birthday, gender and
 * consent fields.
 */
using System;
using System.Collections.Generic;
using MPA.Shared.Model;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public abstract class MeasurementMetaDataDto
    {
        public virtual string? Remark { get; set; }
        public virtual IList<string>? Tags { get; set; }
        public virtual string? ProbeSerialNumber { get; set; }
        public virtual int Index { get; set; }
        public virtual Double? AmbientTemperature_Celsius { get; set; }
        public virtual Double? AmbientRelativeHumidity { get; set; }
        public virtual Double? AmbientAirPressure { get; set; }
        /// <summary>
        /// TakeCount is a separate value; nothing here ties it to the length of a derived class's
        /// take list.
        /// </summary>
        public virtual int TakeCount { get; set; }
        /// <summary>
        /// This is non-nullable here, unlike the DateTime? on GenericTakeDto, so an unset value
        /// reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TimeOfMeasurement { get; set; }
        /// <summary>
        /// This is a reference property with no initialiser, so it stays null until a configuration
        /// is assigned.
        /// </summary>
        public MeasurementConfig MeasurementConfiguration { get; set; }
        public virtual MeasurementSessionDto Session { get; set; }
    }

    [Serializable]
    public class MeasurementConfig : IProbeMeasurementConfiguration
    {
        public ProbeMeasurementMode CurrentMeasurementMode { get; set; }
        /// <summary>
        /// Each count and its Unlimited flag are independent properties. Setting the flag does not
        /// change the count, so readers must consult both.
        /// </summary>
        public int NumberValuesForAverage { get; set; }
        public bool IsNumberValuesForAverageUnlimited { get; set; }
        public int? NumberRepetitions { get; set; }
        public bool IsNumberRepetitionsUnlimited { get; set; }
        public TimeSpan? MeasuringInterval { get; set; }
        public double? ContinuousSpreadThreshold { get; set; }
        public TimeSpan? ContinuousTimeThreshold { get; set; }
        /// <summary>
        /// If unassigned, StopEvent holds the enum's zero value.
        /// </summary>
        public StopEventType StopEvent { get; set; }
    }

    [Serializable]
    public class MeasurementSessionDto
    {
        /// <summary>
        /// Study, Subject and Operator have no initialisers, so each stays null until assigned.
        /// </summary>
        public MeasurementStudy Study { get; set; }
        public MeasurementSubject Subject { get; set; }
        public MeasurementOperator Operator { get; set; }

        public int? T { get; set; }
    }

    [Serializable]
    public class MeasurementStudy : IStudy
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This starts false, so a new study is non-strict until set otherwise.
        /// </summary>
        public bool IsStrict { get; set; } = false;
    }

    [Serializable]
    public class MeasurementSubject : ISubject, IPerson
    {
        public string SubjectCode { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string StreetAndNo { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime? Birthday { get; set; }
        public PersonGender Gender { get; set; }
        /// <summary>
        /// Consent starts false on a new subject; the operator's flag below defaults the same way.
        /// </summary>
        public bool IsDataStorageAgreed { get; set; } = false;
    }

    [Serializable]
    public class MeasurementOperator : IUser, IPerson
    {
        public string Username { get; set; }
        public bool IsAdmin { get; set; }
        public string PasswordEncrypted { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime? Birthday { get; set; }
        public PersonGender Gender { get; set; }
        public bool IsDataStorageAgreed { get; set; } = false;
    }
}
