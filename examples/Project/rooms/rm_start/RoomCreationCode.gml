var _total = addNumbers(1, 2);
global.startTotal = _total;
