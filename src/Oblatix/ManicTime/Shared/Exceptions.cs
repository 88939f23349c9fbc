namespace Oblatix.ManicTime.Shared;

/// <summary>What was asked for does not exist.</summary>
public class NotFoundException(string message) : Exception(message);

/// <summary>The operation is not valid for what it was asked on.</summary>
public class OperationValidationException(string message) : Exception(message);
