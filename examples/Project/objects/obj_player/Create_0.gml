moveSpeed = 4;
hitPoints = 10;
greeting = makeGreeting("player");
