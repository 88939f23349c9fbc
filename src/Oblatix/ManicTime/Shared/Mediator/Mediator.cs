namespace Oblatix.ManicTime.Shared.Mediator;

using Autofac;

/// <summary>A request that its <see cref="IRequestHandler{TRequest,TResponse}"/> answers with a <typeparamref name="TResponse"/>.</summary>
public interface IRequest<TResponse>
{
}

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
	Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

/// <summary>The answer of a request that answers nothing.</summary>
public readonly record struct Unit
{
	public static readonly Unit Value = new();
}

/// <summary>
/// Sends requests to their handlers, registered in the container.
/// </summary>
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
