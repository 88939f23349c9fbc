namespace Oblatix.ManicTime.Shared.Mediator;

using Autofac;

public interface IRequest<TResponse>
{
}

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
	Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

public readonly record struct Unit
{
	public static readonly Unit Value = new();
}

public class Mediator(ILifetimeScope lifetimeScope)
{
	public async Task<object> SendAsync(object request, CancellationToken cancellationToken)
	{
		var responseType = request.GetType().GetInterfaces()
			.Single(a => a.IsGenericType && a.GetGenericTypeDefinition() == typeof(IRequest<>))
			.GetGenericArguments()[0];
		var handler = lifetimeScope.Resolve(typeof(IRequestHandler<,>).MakeGenericType(request.GetType(), responseType));
		var task = (Task)handler.GetType().GetMethod(nameof(IRequestHandler<IRequest<Unit>, Unit>.Handle))!.Invoke(handler, [request, cancellationToken])!;
		await task.ConfigureAwait(false);
		return task.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(task);
	}
}
