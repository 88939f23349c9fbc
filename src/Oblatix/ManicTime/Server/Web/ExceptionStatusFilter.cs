namespace Oblatix.ManicTime.Server.Web;

using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.ManicTime.Shared;

public class ExceptionStatusFilter : IExceptionFilter
{
	public void OnException(ExceptionContext context)
	{
		int? statusCode = context.Exception switch
		{
			ValidationException or OperationValidationException => StatusCodes.Status400BadRequest,
			NotFoundException => StatusCodes.Status404NotFound,
			UnauthorizedAccessException => StatusCodes.Status403Forbidden,
			_ => null
		};

		if (statusCode != null)
		{
			context.Result = new ObjectResult(context.Exception.Message) { StatusCode = statusCode };
			context.ExceptionHandled = true;
		}
	}
}
