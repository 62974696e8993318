/*
 * Dispatches plugin requests through MediatR: SafeSend catches any failure, logs it and reports it
 * through the request's callback instead of throwing, while Send passes exceptions to the caller.
 */
using Autofac;
using FenlaLia.Contract;
using Dratavo.Logging;
using Dratavo.Plugin.API;
using Dratavo.Plugin.API.Requests;
using MediatR;
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin
{
	internal class SafeMediator : ISafeMediator
	{
		private readonly IMediator _mediator;

		private readonly ILogger _logger;

		public SafeMediator(IMediator mediator, ILogger logger)
		{
			_mediator = mediator;
			_logger = logger;
		}

		public async Task SafeSend(ApiRequestBase request)
		{
			try
			{
				await _mediator.Send(request, default(CancellationToken));
			}
			catch (Exception ex)
			{
				_logger.Error(ex.Message, ex);
				// The caller learns of the failure only through this callback, which carries false
				// and the exception message.
				request.Callback(new CallbackResult(false, ex.Message, ""));
			}
		}

		/// <summary>
		/// Unguarded, so handler exceptions propagate.
		/// </summary>
		public async Task Send(IRequest request)
		{
			await _mediator.Send(request, default(CancellationToken));
		}
	}
}
