namespace fenrator.Models;

/// <summary>
/// Request bodies; the property names are the JSON keys the server reads.
/// </summary>
public record Payload<T>(T data);

public record StartData(string token, string odometer, string vehicleID);

public record PassengerIdInfo<T>(T token);

public record TripOdometerReadingPost(string token, decimal odometer, int tripID, char stopType);
